/*
 * Stores and reads settings under a fixed per-application key in the current user's registry hive.
 * Each call opens the key, creating it if needed, does one read or write and closes it again, so
 * the field only holds the most recent handle. Booleans are kept as 1 or 0, DateTime as a
 * tick-count string, and Point as "X,Y". Each getter returns its default when the key cannot be
 * opened or the value is missing.
 */
using System;
using Microsoft.Win32;
using System.Drawing;

namespace dorlato
{
  public class dorlatoConfig
  {
    private string gsRootKey;
    private RegistryKey gxConfigRoot;
		
    public dorlatoConfig(string sConfigKeyName)
    {
      gsRootKey = @"Software\DORLATO GmbH\" + sConfigKeyName;
    }

    public bool SetValue(string sName, String sValue)
    {
      // CreateSubKey opens the key if it exists and creates it otherwise, so the first write also
      // makes the key.
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        gxConfigRoot.SetValue(sName, sValue);
        gxConfigRoot.Close();
        return true;
      }
      return false;
    }

    public bool SetValue(string sName, int nValue)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        gxConfigRoot.SetValue(sName, nValue);
        gxConfigRoot.Close();
        return true;
      }
      return false;
    }

    public bool SetValue(string sName, bool yValue)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        if (yValue)
          gxConfigRoot.SetValue(sName, 1);
        else
          gxConfigRoot.SetValue(sName, 0);
        gxConfigRoot.Close();
        return true;
      }
      return false;
    }

    public bool SetValue(string sName, DateTime dtValue)
    {
      // A DateTime is stored as its Ticks count written as a string.
      return SetValue(sName, dtValue.Ticks.ToString());
    }

    public bool SetValue(string sName, Point ptValue)
    {
      // Point(10,-5) is stored as "10,-5".
      return SetValue(sName, ptValue.X.ToString() + "," + ptValue.Y.ToString());
    }

    public String GetValue(string sName, string sDefault)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        String sValue = (String)gxConfigRoot.GetValue(sName, sDefault);
        gxConfigRoot.Close();
        return sValue;
      }
      return sDefault;
    }

    public int GetValue(string sName, int nDefault)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        // The cast expects a DWORD; a value stored under this name as a string throws
        // InvalidCastException.
        int nValue = (int)gxConfigRoot.GetValue(sName, nDefault);
        gxConfigRoot.Close();
        return nValue;
      }
      return nDefault;
    }

    public bool GetValue(string sName, bool yDefault)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        int nValue = 0;
        if (yDefault)
          nValue = (int)gxConfigRoot.GetValue(sName, 1);
        else
          nValue = (int)gxConfigRoot.GetValue(sName, 0);
        gxConfigRoot.Close();
        // Any nonzero stored value counts as true.
        return (nValue != 0);
      }
      return yDefault;
    }

    public DateTime GetValue(string sName, DateTime dtDefault)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        String sValue = (String)gxConfigRoot.GetValue(sName, dtDefault.Ticks.ToString());
        gxConfigRoot.Close();
        // A missing value falls back to the default's ticks string; text that is not a number
        // makes Convert.ToInt64 throw FormatException.
        return new DateTime(Convert.ToInt64(sValue));
      }
      return dtDefault;
    }

    public Point GetValue(string sName, Point ptDefault)
    {
      gxConfigRoot = Registry.CurrentUser.CreateSubKey(gsRootKey);
      if (gxConfigRoot != null)
      {
        String sValue = (String)gxConfigRoot.GetValue(sName, ptDefault.X.ToString() + "," + ptDefault.Y.ToString());
        gxConfigRoot.Close();
        String[] parts = sValue.Split(',');
        // A value that does not split into exactly two parts returns the default; for example "10"
        // gives ptDefault. Parts that are not numbers still throw.
        if (parts.Length == 2)
          return new Point(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]));
        return ptDefault;
      }
      return ptDefault;
    }
  }
}
