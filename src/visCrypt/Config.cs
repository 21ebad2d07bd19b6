using System;
using System.Windows.Forms;

namespace visCrypt
{
	/// <summary>
	/// Summary description for Config.
	/// </summary>
	public class Config
	{
		// Static Typed Properties (pesistent)
		public const string			LANGUAGE_SYSTEM				= "xx";
		/// <summary>
		/// Every property below reads and writes through this one store. The key strings are the
		/// stored names, so renaming a key makes earlier saved values unreachable.
		/// </summary>
		private static dorlato.dorlatoConfig		gxConfObj				= new dorlato.dorlatoConfig(dorlato.dorlatoUtil.ApplicationName);
		private const int LISTFONTSIZE_STANDARD				= 9;
		private const int REENCRYPTTIMER_STANDARD			= 100;
		private const int MAXLISTITEMCOUNT_STANDARD			= 500;
		// shutdown1: 0=disabled, 1=instantly
		private const int SHUTDOWN_STANDARD					= 2;	// 5 minutes
		private const string SOUND_FILENAME					= "visCrypt.wav";
		
		

		public Config()
		{
			
		}

		/// <summary>
		/// Number of (decrypted/encrypted) list items as depth measure for statitics 
		/// </summary>
		public static int	MaxListItemCount
		{
			get { return gxConfObj.GetValue("MaxListItemCount", MAXLISTITEMCOUNT_STANDARD); }
			set { gxConfObj.SetValue("MaxListItemCount", value); }
		}

		/// <summary>
		/// Indicates if program was able to read the picture file list from registry.
		/// False is for e.g. wrong unique key in registry
		/// </summary>
		public static bool ReadPicturesFailed
		{
			get { return gxConfObj.GetValue("ReadPicturesFailed", false); }
			set { gxConfObj.SetValue("ReadPicturesFailed", value); }
		}

		/// <summary>
		/// Indicates if the old picture dialog is used
		/// </summary>
		public static bool UseOldPictureDialog
		{
			get { return gxConfObj.GetValue("UseOldPictureDialog", false); }
			set { gxConfObj.SetValue("UseOldPictureDialog", value); }
		}

		/// <summary>
		/// Name and path of sound file used if a warning timer expires
		/// </summary>
		public static string SoundFilename
		{
			// Plain concatenation with no separator, so ApplicationDirectory must already end in a
			// backslash. The defaults of LogFile and ConfFile rely on the same for
			// MyDocumentsDirectory.
			get { return (dorlato.dorlatoUtil.ApplicationDirectory + SOUND_FILENAME); }
		}

		/// <summary>
		/// Filename and path of logging file
		/// Standard in \My Documents\visCrypt.log
		/// </summary>
		public static string LogFile
		{
			get { return gxConfObj.GetValue("LogFile", dorlato.dorlatoUtil.MyDocumentsDirectory + @"visCrypt.log"); }
			set { gxConfObj.SetValue("LogFile", value); }
		}

		/// <summary>
		/// Filename (without path) where the encrypted file list is stored, 
		/// secured by the user password
		/// </summary>
		public static string ConfFileName
		{
			get { return gxConfObj.GetValue("ConfFileName", "visCrypt.conf"); }
			set { gxConfObj.SetValue("ConfFileName", value); }
		}

		/// <summary>
		/// Filename and path where the encrypted file list is stored, 
		/// secured by the user password
		/// Used only intermally
		/// </summary>
		public static string ConfFile
		{
			// The default is derived from ConfFileName at read time. Once ConfFile has been
			// stored, changing ConfFileName no longer affects it.
			get { return gxConfObj.GetValue("ConfFile", dorlato.dorlatoUtil.MyDocumentsDirectory + ConfFileName); }
			set { gxConfObj.SetValue("ConfFile", value); }
		}

		/// <summary>
		/// Indicates if a file is opened after decryption
		/// </summary>
		public static bool ExecuteOnDecrypt
		{
			get { return gxConfObj.GetValue("ExecuteOnDecrypt", true); }
			set { gxConfObj.SetValue("ExecuteOnDecrypt", value); }
		}

		/// <summary>
		/// Indicates if an instant encryption of a decrypted file should be made through a warning timer
		/// </summary>
		public static bool InstantReencrypt
		{
			get { return gxConfObj.GetValue("InstantReencrypt", true); }
			set { gxConfObj.SetValue("InstantReencrypt", value); }
		}

		/// <summary>
		/// Indicates if (reset) logging file should be used 
		/// </summary>
		public static bool EnableLogging
		{
			get { return gxConfObj.GetValue("EnableLogging", false); }
			set { gxConfObj.SetValue("EnableLogging", value); }
		}
		
		/// <summary>
		/// Indicates if original file is deleted after encryption
		/// </summary>
		public static bool DeleteOrgFileAfterCrypt
		{
			get { return gxConfObj.GetValue("DeleteOrgFileAfterCrypt", true); }
			set { gxConfObj.SetValue("DeleteOrgFileAfterCrypt", value); }
		}

		/// <summary>
		/// Indicates if the subdirectory structure is shown 
		/// </summary>
		public static bool ShowFolderStructure
		{
			get { return gxConfObj.GetValue("ShowFolderStructure", true); }
			set { gxConfObj.SetValue("ShowFolderStructure", value); }
		}

		/// <summary>
		/// Indicates if the encrypted files are shown 
		/// </summary>
		public static bool ShowEncryptedFiles
		{
			get { return gxConfObj.GetValue("ShowEncryptedFiles", true); }
			set { gxConfObj.SetValue("ShowEncryptedFiles", value); }
		}

		/// <summary>
		/// Indicates if the decrypted files are shown 
		/// </summary>
		public static bool ShowDecryptedFiles
		{
			get { return gxConfObj.GetValue("ShowDecryptedFiles", true); }
			set { gxConfObj.SetValue("ShowDecryptedFiles", value); }
		}

		/// <summary>
		/// Indicates the amount of time in seconds to re-encrypt a file
		/// </summary>
		public static int	ReencryptTimer
		{
			get { return gxConfObj.GetValue("ReencryptTimer", REENCRYPTTIMER_STANDARD); }
			set  { gxConfObj.SetValue("ReencryptTimer", value); }
		}

		/// <summary>
		/// Font size of file lists
		/// </summary>
		public static int	ListFontSize
		{
			get { return gxConfObj.GetValue("ListFontSize", LISTFONTSIZE_STANDARD); }
			set { gxConfObj.SetValue("ListFontSize", value); }
		}

		/// <summary>
		/// Amount of time in minutes to shut down after zero decrypted files
		/// </summary>
		public static int ShutdownAfterTimeMinutes
		{
			get 
			{
				// The stored value is a code, not minutes: 2 gives 5, 3 gives 15, 4 gives 60. Any
				// other code, such as 0, is returned unchanged.
				int iTime = gxConfObj.GetValue("ShutdownAfterTime", SHUTDOWN_STANDARD);

				switch(iTime)
				{
					case 2: return 5;
					case 3: return 15;
					case 4: return 60;
					default: return iTime;
				}
			}
		}
		/// <summary>
		/// Same key as ShutdownAfterTimeMinutes, but this holds the raw code. Assign codes here,
		/// never minutes, or the mapping above changes meaning.
		/// </summary>
		public static int ShutdownAfterTime
		{
			get { return gxConfObj.GetValue("ShutdownAfterTime", SHUTDOWN_STANDARD); }
			set { gxConfObj.SetValue("ShutdownAfterTime", value); }
		}


		/// <summary>
		/// Full path to last working directory (path or subdirectory)
		/// </summary>
		public static string LastWorkingFolder
		{
			// Default is the device root folder.
			get { return gxConfObj.GetValue("LastWorkingFolder", @"\"); }
			set { gxConfObj.SetValue("LastWorkingFolder", value); }
		}

		/// <summary>
		/// Registration code (per device ID). Finally to unlock all program features
		/// </summary>
		public static string RegCode
		{
			get { return gxConfObj.GetValue("RegCode", ""); }
			set { gxConfObj.SetValue("RegCode", value); }
		}

		/// <summary>
		/// Current language used for localized UI display
		/// </summary>
		public static string Language
		{
			get 
			{
				// A stored "xx" is never returned from here; it is replaced by the current system
				// language. Use LanguageRaw to see the stored marker itself.
				string sLanguage = gxConfObj.GetValue("Language", dorlato.dorlatoUtil.Language);
				// Always show udefined language in current system language:
				if(sLanguage == LANGUAGE_SYSTEM)
					return dorlato.dorlatoUtil.Language;
				return sLanguage; 
			}
			set { gxConfObj.SetValue("Language", value); }
		}

		/// <summary>
		/// Current language used as it was set in config file
		/// </summary>
		public static string LanguageRaw
		{ get { return gxConfObj.GetValue("Language", dorlato.dorlatoUtil.Language); } }

		/// <summary>
		/// Time the program was activated at last
		/// </summary>
		public static DateTime LastProgramActivation
		{
			get 
			{ 
				// 172800 s × 10,000,000 ticks/s = 1,728,000,000,000 ticks, i.e. 48 hours. The
				// default is recomputed on every read, so until a value is stored it moves with
				// the clock.
				long lDefault = DateTime.Now.Ticks - 172800L*10000000L; // 172800 seconds = 48 hours
				DateTime dtDefault = new DateTime(lDefault);

				return gxConfObj.GetValue("LPA", dtDefault); 
			}
			set { gxConfObj.SetValue("LPA", value); }
		}
	}
}
