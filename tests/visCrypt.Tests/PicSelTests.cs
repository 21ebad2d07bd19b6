/*
 * Checks the picture chooser frmPicSel by reaching its non-public members through reflection. The
 * tests cover which files a folder search collects, how choosing a card folder starts a new
 * search, and how a thumbnail is scaled. Files are written under sTempDir, and results are read
 * back from the form's fields.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class PicSelTests : ProgramTest
	{
		[Fact]
		public void OnlyTheShownPictureTypesAreListedWithSubfolders()
		{
			// b.JPG shows that extensions match regardless of case, c.bmp that a type switched off
			// is skipped, e.txt that other files are ignored, and sub/f.png that subfolders are
			// searched too.
			Directory.CreateDirectory(Path.Combine(sTempDir, "sub"));
			foreach (string sName in new[] { "a.png", "b.JPG", "c.bmp", "d.gif", "e.txt", "sub/f.png" })
				File.WriteAllText(Path.Combine(sTempDir, sName), "");
			frmPicSel frm = new frmPicSel();
			frm.yShowBMP = false;
			frm.yShowGIF = true;
			frm.yShowPNG = true;
			frm.yShowJPG = true;
			string[] asFiles = new string[500];
			// The count goes in as 0 and is read back from args[2], because reflection hands
			// by-reference arguments back through the argument array.
			object[] args = { sTempDir, asFiles, 0 };

			Invoke(frm, "FindPictures", args);

			Assert.Equal(4, (int)args[2]);
			// Paths are cut to their part below sTempDir and sorted, so the check does not depend
			// on the order in which folders are listed.
			Assert.Equal(new[] { "a.png", "b.JPG", "d.gif", "sub\\f.png" },
				asFiles.Take(4).Select(s => s.Substring(sTempDir.Length + 1)).OrderBy(s => s));
		}

		[Fact]
		public void AChosenCardIsSearchedAfterAnEmptyFolderAndItsThumbnailsKeepTheirShape()
		{
			Directory.CreateDirectory(Path.Combine(sTempDir, "empty"));
			Directory.CreateDirectory(Path.Combine(sTempDir, "card"));
			Bitmap bmp = new Bitmap(120, 100);
			Graphics.FromImage(bmp).Clear(Color.Red);
			bmp.Save(Path.Combine(sTempDir, "card", "a.png"), System.Drawing.Imaging.ImageFormat.Png);
			frmPicSel frm = new frmPicSel();
			frm.yShowPNG = true;
			// The root is an empty folder, so ReadPictures finds nothing there, and the one
			// picture counted below can only come from the card chosen next.
			typeof(frmPicSel).GetField("gsRootDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frm, Path.Combine(sTempDir, "empty"));
			Invoke(frm, "ReadPictures");
			ComboBox cbo = Field<ComboBox>(frm, "cboCard");

			cbo.SelectedIndex = cbo.Items.Add(Path.Combine(sTempDir, "card").TrimStart('/'));
			Field<Timer>(frm, "tLoader").Enabled = false;

			Assert.Equal(1, Field<int>(frm, "iPictureCount"));
			object[] args = { Field<string[]>(frm, "sFiles")[0], 0, 0 };
			Bitmap bmpThumb = (Bitmap)typeof(frmPicSel).GetMethod("LoadPicture", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
			// args[1] returns the source width of 120. Scaling 100 high to 75 gives a factor of
			// 0.75, so red covers x 5 to 94 on row 37, the middle of 75. The probes at 3, 6, 93
			// and 96 each stay a pixel or two clear of the blended edges.
			Assert.Equal(120, (int)args[1]);
			// 120x100 fills the 100x75 box's height: 90 wide, from x = 5
			Assert.Equal(Color.White.ToArgb(), bmpThumb.GetPixel(3, 37).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), bmpThumb.GetPixel(6, 37).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), bmpThumb.GetPixel(93, 37).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bmpThumb.GetPixel(96, 37).ToArgb());
		}
	}
}
