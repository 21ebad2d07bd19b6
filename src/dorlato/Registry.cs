namespace dorlato {
	#region Registry Public Interface
	// registry root keys
	public sealed class Registry
	{
		// Grabbed the public members from 
		// .NET Framework 2.0 version of the Registry class
		public static readonly RegistryKey LocalMachine = new RegistryKey(2147483650u, "HKEY_LOCAL_MACHINE", true, true);
		/// <summary>
		/// The numeric handles are the standard predefined registry root key values that the Win32
		/// registry API expects.
		/// </summary>
		public static readonly RegistryKey CurrentUser = new RegistryKey(2147483649u, "HKEY_CURRENT_USER", true, true);
		public static readonly RegistryKey ClassesRoot = new RegistryKey(2147483648u, "HKEY_CLASSES_ROOT", true, true);
		public static readonly RegistryKey Users = new RegistryKey(2147483651u, "HKEY_USERS", true, true);
	}
	#endregion
}
