using System.IO;
using System.Linq;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class PicSelTests : ProgramTest
	{
		[Fact]
		public void OnlyTheShownPictureTypesAreListedWithSubfolders()
		{
			Directory.CreateDirectory(Path.Combine(sTempDir, "sub"));
			foreach (string sName in new[] { "a.png", "b.JPG", "c.bmp", "d.gif", "e.txt", "sub/f.png" })
				File.WriteAllText(Path.Combine(sTempDir, sName), "");
			frmPicSel frm = new frmPicSel();
			frm.yShowBMP = false;
			frm.yShowGIF = true;
			frm.yShowPNG = true;
			frm.yShowJPG = true;
			string[] asFiles = new string[500];
			object[] args = { sTempDir, asFiles, 0 };

			Invoke(frm, "FindPictures", args);

			Assert.Equal(4, (int)args[2]);
			Assert.Equal(new[] { "a.png", "b.JPG", "d.gif", "sub\\f.png" },
				asFiles.Take(4).Select(s => s.Substring(sTempDir.Length + 1)).OrderBy(s => s));
		}
	}
}
