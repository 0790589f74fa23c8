using System;
using Microsoft.Win32;

namespace Net.Core.SystemEx
{
    /******************************************************
     * How to use to modify the Registry file of programs
     * under Windows system
     * 
     * Default : RegistryHelper.BaseRegistryKey = Registry.LocalMachine
     *           RegistryHelper.SubKey = "SOFTWARE\\"
     * 
     * Read() : Read the first value which one is you want.
     * Write() : Rewrite(add) the new value by the Key.
     * ***********************************************************/
    public class RegistryHelper
    {
        #region Fields

        /// <summary>
        /// Defaults point at HKEY_LOCAL_MACHINE\SOFTWARE, where writing usually needs administrator
        /// rights; set SubKey and BaseRegistryKey before use.
        /// </summary>
        string subKey = "SOFTWARE\\";
        RegistryKey baseRegistryKey = Registry.LocalMachine;

        #endregion

        #region Properties

        /// <summary>
        /// As the registry key part of the sub key name.
        /// </summary>
        public string SubKey
        {
            get { return subKey; }
            set { subKey = value; }
        }

        /// <summary>
        /// As the registry key base.
        /// </summary>
        public RegistryKey BaseRegistryKey
        {
            get { return baseRegistryKey; }
            set { baseRegistryKey = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor, init the fields have the default value.
        /// </summary>
        public RegistryHelper() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// To read the register value by the key.
        /// </summary>
        /// <param name="KeyName">The way to indicate the register value name.</param>
        /// <returns>If it is the first read, then return null; Else return the previous value of the register.</returns>
        public string Read(string KeyName)
        {
            RegistryKey rk = baseRegistryKey;
            // Opened read-only; a missing subkey returns null and is not created.
            using (RegistryKey sk1 = rk.OpenSubKey(subKey, false))
            {
                if (sk1 == null)
                    return null;
                try
                {
                    // A missing value gives an empty string, not null. Registry names ignore case,
                    // so upper-casing only affects how Write stores the name.
                    return Convert.ToString(sk1.GetValue(KeyName.ToUpper()));
                }
                catch (Exception e)
                {
                    // Errors go to ExceptionThrown instead of propagating; with no subscriber they
                    // are lost.
                    ThrowException(e.Message);
                    return null;
                }
            }
        }


        /// <summary>
        /// Add a new value in this register or modify it.
        /// </summary>
        /// <param name="KeyName">The way to indicate value name.</param>
        /// <param name="Value">The way to indicate what the new value is.</param>
        /// <returns></returns>
        public bool Write(string KeyName, object Value)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // CreateSubKey opens the key for writing and creates any missing part of the path.
                using (RegistryKey sk1 = rk.CreateSubKey(subKey))
                {
                    if (sk1 != null)
                    {
                        // The stored registry type follows Value's runtime type, as SetValue
                        // decides.
                        sk1.SetValue(KeyName.ToUpper(), Value);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ThrowException(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Delete the register value by the key.
        /// </summary>
        /// <param name="KeyName">The way to indicate the register value name.</param>
        /// <returns></returns>
        public bool DeleteKey(string KeyName)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // DeleteValue throws when the value does not exist, which is reported as false.
                using (RegistryKey sk1 = rk.CreateSubKey(subKey))
                {
                    if (sk1 != null)
                        sk1.DeleteValue(KeyName.ToUpper());
                    return true;
                }
            }
            catch (Exception e)
            {
                ThrowException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Delete the key.
        /// </summary>
        /// <returns></returns>
        public bool DeleteSubKeyTree()
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // Removes SubKey and everything under it from the base key.
                using (RegistryKey sk1 = rk.CreateSubKey(subKey))
                {
                    if (sk1 != null)
                        rk.DeleteSubKeyTree(subKey);
                    return true;
                }
            }
            catch (Exception e)
            {
                ThrowException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets the friends key of the base register key 
        /// </summary>
        /// <returns></returns>
        public int GetSubKeyCount()
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // Counts the direct children of SubKey, not of the base key; a missing subkey
                // gives 0.
                using (RegistryKey sk1 = rk.OpenSubKey(subKey))
                {
                    if (sk1 != null)
                        return sk1.SubKeyCount;
                    else
                        return 0;
                }
            }
            catch (Exception e)
            {
                ThrowException(e.Message);
                return 0;
            }
        }

        #endregion

        #region Event

        public event ExceptionThrownEventHandler ExceptionThrown;

        /// <summary>
        /// Passes only the message on; the exception object and its stack trace are not kept.
        /// </summary>
        private void ThrowException(string message)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(this, message);
            }
        }

        #endregion
    }
}
