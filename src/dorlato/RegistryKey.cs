using System;

namespace dorlato
{
	/// <summary>
	/// A key of the registry, opened from one of the roots in Registry. Each call is handed on to
	/// the framework's registry.
	/// </summary>
	public sealed class RegistryKey
	{
		private Microsoft.Win32.RegistryKey xKey;

		internal RegistryKey(uint nRootHandle, string sName, bool yWritable, bool yRoot)
		{
			xKey = Microsoft.Win32.RegistryKey.OpenBaseKey((Microsoft.Win32.RegistryHive)unchecked((int)nRootHandle), Microsoft.Win32.RegistryView.Default);
		}

		private RegistryKey(Microsoft.Win32.RegistryKey xKey)
		{
			this.xKey = xKey;
		}

		private static RegistryKey Wrap(Microsoft.Win32.RegistryKey xKey)
		{
			if (xKey == null)
				return null;
			return new RegistryKey(xKey);
		}

		public RegistryKey CreateSubKey(string sSubKey)
		{
			return Wrap(xKey.CreateSubKey(sSubKey));
		}

		public RegistryKey OpenSubKey(string sSubKey)
		{
			return Wrap(xKey.OpenSubKey(sSubKey));
		}

		public object GetValue(string sName)
		{
			return xKey.GetValue(sName);
		}

		public object GetValue(string sName, object xDefault)
		{
			return xKey.GetValue(sName, xDefault);
		}

		public void SetValue(string sName, object xValue)
		{
			xKey.SetValue(sName, xValue);
		}

		public void Close()
		{
			xKey.Close();
		}
	}
}
