/*
 * Drives the visual password panel vkPanel through frmLogin in three cases: defining and
 * confirming a picture password, a failed confirmation, and entering a PIN on the pad. Clicks and
 * presses are simulated by calling protected handlers through reflection, and the menu's first
 * item moves each step forward. Messages shown to the user collect in lstMessages, and saved
 * settings go to Config.ConfFile, where later login forms read them back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class VkPanelTests : ProgramTest
	{
		/// <summary>
		/// Every password uses these four points. The tests shift them to show that offsets of up
		/// to 5 pixels per axis still match, while a shift of 30 does not.
		/// </summary>
		private static readonly Point[] axClicks = { new Point(20, 30), new Point(100, 50), new Point(60, 150), new Point(200, 200) };

		private static void ClickPicture(vkPanel vk, int dx, int dy)
		{
			PictureBox pic = Field<PictureBox>(vk, "picVisDoor");
			foreach (Point pt in axClicks)
			{
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, pt.X + dx, pt.Y + dy, 0);
				Invoke(pic, "OnMouseDown", e);
				Invoke(pic, "OnMouseUp", e);
			}
		}

		private frmLogin LoginFromFile()
		{
			frmLogin frm = new frmLogin(null);
			frm.vkMode = vkBase.tVKMode.vkmLogin;
			frm.RefreshVkData();
			return frm;
		}

		[Fact]
		public void PicturePasswordIsDefinedVerifiedSavedAndCheckedAtLogin()
		{
			frmLogin frm = new frmLogin(null);
			vkPanel vk = frm.myVkPanel;
			vkBase.tVisKeyInfo xInfo = vk.GetVisKeyInfo();
			xInfo.yClickHint = 1;
			vk.SetVisKeyInfo(xInfo);
			// the picture as LoadPictureFromFile leaves it
			MemoryStream ms = new MemoryStream();
			// A blank 240x240 PNG is placed in the panel's stream fields and restored, so a
			// picture is present without reading a file.
			new Bitmap(240, 240).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			typeof(vkPanel).GetField("abVisDoorStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vk, ms.ToArray());
			typeof(vkPanel).GetField("lVisDoorSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vk, ms.Length);
			vk.RestoreVisDoorFromStream();
			vk.InitPanel();

			ClickPicture(vk, 0, 0);
			// The first pass defines the password and asks for a repeat. The second pass, shifted
			// by (4, -3), confirms it and saves the settings.
			frm.Menu.MenuItems[0].PerformClick();
			ClickPicture(vk, 4, -3);
			frm.Menu.MenuItems[0].PerformClick();

			Assert.Equal(new[] { "Please repeat your password.", "The password was confirmed.",
				"The settings were saved in " + Config.ConfFile + ". Please keep a backup copy of this file." }, lstMessages);
			Assert.Equal(8, vk.LoginPassword.Length);

			frmLogin frmLater = LoginFromFile();
			ClickPicture(frmLater.myVkPanel, -5, 5);
			frmLater.myVkPanel.Process();
			Assert.True(frmLater.myVkPanel.PasswordOK(frmLater.GetLoginPassword()));
			Assert.Equal(240, frmLater.myVkPanel.GetVisDoor().Width);

			// ResetVkBase drops the accepted clicks, so the shift of 30 is judged on its own.
			frmLater.myVkPanel.ResetVkBase();
			ClickPicture(frmLater.myVkPanel, 30, 0);
			frmLater.myVkPanel.Process();
			Assert.False(frmLater.myVkPanel.PasswordOK(frmLater.GetLoginPassword()));
		}

		[Fact]
		public void DifferingVerificationStartsTheDefinitionAgain()
		{
			frmLogin frm = new frmLogin(null);
			ClickPicture(frm.myVkPanel, 0, 0);
			frm.Menu.MenuItems[0].PerformClick();
			// This repeat is shifted 30 down, beyond the matching range, so the definition starts
			// over and no file is written.
			ClickPicture(frm.myVkPanel, 0, 30);
			frm.Menu.MenuItems[0].PerformClick();

			Assert.Equal("The passwords differ. Please enter the password again.", lstMessages.Last());
			Assert.Equal(vkBase.tVKMode.vkmDefine, frm.vkMode);
			Assert.False(File.Exists(Config.ConfFile));
		}

		[Fact]
		public void PinPasswordFromThePadLogsIn()
		{
			frmLogin frm = new frmLogin(null);
			frm.myVkPanel.PWDMode = vkBase.tPWDMode.pmPIN;
			frm.myVkPanel.InitPanel();
			TextBox txtVerify = Field<TextBox>(frm.myVkPanel, "txtVerify");
			foreach (string sButton in new[] { "btnFour", "btnTwo", "btnClear", "btnSeven" })
				Invoke(Field<ButtonEx>(frm.myVkPanel, sButton), "OnClick", System.EventArgs.Empty);
			// a second quick tap on 7: the window system sends a double click and the release
			ButtonEx btnSeven = Field<ButtonEx>(frm.myVkPanel, "btnSeven");
			foreach (int nMsg in new[] { 0x0203, 0x0202 })
				Invoke(btnSeven, "WndProc", Message.Create(btnSeven.Handle, nMsg, (IntPtr)1, (IntPtr)0x00050005));
			Assert.Equal("477", Field<TextBox>(frm.myVkPanel, "txtDefine").Text);
			txtVerify.Text = "477";
			frm.Menu.MenuItems[0].PerformClick();

			Assert.Equal("477", frm.GetLoginPassword());
			// Fresh login forms read both the PIN and the PIN mode back from the saved settings.
			Assert.True(LoginFromFile().myVkPanel.PasswordOK("477"));
			Assert.Equal(vkBase.tPWDMode.pmPIN, LoginFromFile().myVkPanel.PWDMode);
		}
	}
}
