using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dorlato;
using visCrypt;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace visCrypt.Tests
{
	/// <summary>
	/// Base of the tests: a temp folder holding the settings file and the log, the registry
	/// settings the tests change restored afterwards, English texts, and answers to message boxes.
	/// </summary>
	public abstract class ProgramTest : IDisposable
	{
		protected const string PASSWORD = "secret1";
		protected readonly string sTempDir;
		protected readonly List<string> lstMessages = new List<string>();
		protected DialogResult xAnswer = DialogResult.OK;
		private Type xHookForm;
		private Action<Form> xFormHook;
		private readonly Dictionary<PropertyInfo, object> dicSaved = new Dictionary<PropertyInfo, object>();
		private readonly Timer tAnswer = new Timer();

		protected ProgramTest()
		{
			dorlatoLocalization.LoadTextResources(new Config(), "en");
			foreach (string sName in new[] { "ConfFile", "LogFile", "EnableLogging", "DeleteOrgFileAfterCrypt", "ExecuteOnDecrypt",
				"InstantReencrypt", "LastWorkingFolder", "ShowFolderStructure", "ShowEncryptedFiles", "ShowDecryptedFiles",
				"ListFontSize", "ShutdownAfterTime" })
			{
				PropertyInfo pi = typeof(Config).GetProperty(sName);
				dicSaved[pi] = pi.GetValue(null);
			}
			sTempDir = Path.Combine(Path.GetTempPath(), "visCryptTest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sTempDir);
			Config.ConfFile = sTempDir + "\\visCrypt.conf";
			Config.LogFile = sTempDir + "\\visCrypt.log";
			Config.ExecuteOnDecrypt = false;
			Config.EnableLogging = false;
			Config.ShowFolderStructure = Config.ShowEncryptedFiles = Config.ShowDecryptedFiles = true;
			Config.DeleteOrgFileAfterCrypt = true;

			// message boxes run a modal loop, in which this timer answers them
			tAnswer.Interval = 50;
			tAnswer.Tick += delegate
			{
				foreach (Form frm in Application.OpenForms.Cast<Form>().ToArray())
				{
					FieldInfo fi = frm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (fi == null)
					{
						if (xFormHook != null && frm.Visible && xHookForm.IsInstanceOfType(frm))
						{
							// once, and after the tick, so that message boxes it opens get answered
							Action<Form> xHook = xFormHook;
							xFormHook = null;
							frm.BeginInvoke((MethodInvoker)delegate { xHook(frm); });
						}
						continue;
					}
					lstMessages.Add((string)fi.GetValue(frm));
					frm.DialogResult = xAnswer;
					frm.Close();
				}
			};
			tAnswer.Start();
		}

		public void Dispose()
		{
			tAnswer.Stop();
			foreach (Form frm in Application.OpenForms.Cast<Form>().ToArray())
				frm.Dispose();
			foreach (KeyValuePair<PropertyInfo, object> kv in dicSaved)
				kv.Key.SetValue(null, kv.Value);
			foreach (string sFile in Directory.GetFiles(sTempDir, "*", SearchOption.AllDirectories))
				File.SetAttributes(sFile, FileAttributes.Normal);
			Directory.Delete(sTempDir, true);
		}

		/// <summary>
		/// Runs the action once on the next visible form of type T while a message loop runs.
		/// </summary>
		protected void OnForm<T>(Action<T> xAction) where T : Form
		{
			xHookForm = typeof(T);
			xFormHook = delegate(Form frm) { xAction((T)frm); };
		}

		protected static T Field<T>(object obj, string sName)
		{
			return (T)obj.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		protected static void Invoke(object obj, string sMethod, params object[] args)
		{
			obj.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
		}

		protected string MakeFile(string sName, int nSize)
		{
			string sFile = Path.Combine(sTempDir, sName);
			byte[] abData = new byte[nSize];
			new Random(nSize).NextBytes(abData);
			File.WriteAllBytes(sFile, abData);
			return sFile;
		}

		/// <summary>
		/// Defines a text password in frmLogin as the wizard leaves it: the settings file is written.
		/// </summary>
		protected frmLogin DefineTextPassword(frmLogin frm, string sPassword)
		{
			frm.myVkPanel.PWDMode = vkBase.tPWDMode.pmAlpha;
			frm.vkMode = vkBase.tVKMode.vkmDefine;
			Field<TextBox>(frm.myVkPanel, "txtDefine").Text = sPassword;
			Field<TextBox>(frm.myVkPanel, "txtVerify").Text = sPassword;
			frm.Menu.MenuItems[0].PerformClick();
			return frm;
		}

		/// <summary>
		/// Enters the password in the login form and presses OK.
		/// </summary>
		protected static void EnterLogin(frmLogin frm, string sPassword)
		{
			Field<TextBox>(frm.myVkPanel, "txtLogin").Text = sPassword;
			frm.Menu.MenuItems[0].PerformClick();
		}
	}
}
