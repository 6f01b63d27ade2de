using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Configuration.Install;
using System.Security.Principal;
using System.Management;

namespace OrbitReader20.Install
{
	public class CustomParameters
	{
        /// <summary>
        /// Class for setting keys/values dictionary passed in to Installer
        /// </summary>
        public class Keys
        {
            public const string MyCustomParameter = "MyCustomParameter";
            public const string MyOtherCustomParameter = "MyOtherCustomParameter";
        }

        private string _myCustomParameter;
        private string _myOtherCustomParameter;

        public string MyCustomParameter
        {
            get { return _myCustomParameter; }
        }

        public string MyOtherCustomParameter
        {
            get { return _myOtherCustomParameter; }
        }

        public CustomParameters(InstallContext installContext)
        {
            // Missing parameters come back as null here rather than throwing.
            _myCustomParameter = installContext.Parameters[Keys.MyCustomParameter];
            _myOtherCustomParameter = installContext.Parameters[Keys.MyOtherCustomParameter];
        }

        /// <summary>
        /// Creates a valid CustomParameters object based on an IDictonary object
        /// that contains values named Keys.* that match those
        /// specified in the Keys class.
        /// </summary>
        /// <param name="savedState">An IDictionary object with the correct values.</param>
        public CustomParameters(IDictionary savedState)
        {
            // Keys absent from the saved state leave the field null.
            if (savedState.Contains(Keys.MyCustomParameter))
            {
                _myCustomParameter = (string)savedState[Keys.MyCustomParameter];
            }
            if (savedState.Contains(Keys.MyOtherCustomParameter))
            {
                _myOtherCustomParameter = (string)savedState[Keys.MyOtherCustomParameter];
            }
        }
	}

	[RunInstaller(true)]
	public class InstallerCustomActions : Installer // The RunInstallerAttribute should be set to true for any class you want invoked during installation.
	{
        private System.ComponentModel.IContainer components;

		public InstallerCustomActions()
		{
			 InitializeComponent();  
		}

        /// <summary>
        /// Before install. Called immediately before any install operation 
        /// of the installer object. On a 64 bit OS it removes the driver
        /// and its leftover files and stops the installation.
        /// </summary>
        /// <param name="savedState">currently saved state of the installing object</param>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);

            // Check OS Architecture and exit installation if failed
            if (System.IO.Directory.Exists(@"C:\Program Files (x86)\"))
            {
                ProcessStartInfo driverUtilityInfo = new ProcessStartInfo();

                driverUtilityInfo.CreateNoWindow = false;
                driverUtilityInfo.UseShellExecute = false;
                driverUtilityInfo.FileName = @"C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe";
                driverUtilityInfo.WindowStyle = ProcessWindowStyle.Hidden;
                driverUtilityInfo.Arguments = "/type b /action r /l OrbitReader20 ";
                // Every failure to start the tool (missing exe, access denied) is swallowed, so
                // cleanup below still runs even when the driver tool is absent.
                try
                {
                    // Start the process.
                    using (Process process = Process.Start(driverUtilityInfo))
                    {
                        // Waits with no timeout; setup blocks until the driver tool exits, and its
                        // exit code is never checked.
                        process.WaitForExit();
                    }
                }
                catch { }

                // Directory cleanup if not deleted
                if (System.IO.Directory.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20"))
                {
                    System.IO.Directory.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20", true);
                }

                if (System.IO.File.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk"))
                {
                    System.IO.File.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk");
                }

                // Throwing InstallException from OnBeforeInstall stops the whole install; the
                // Installer base then runs rollback for installers already processed.
                throw new InstallException("This insaller is for 32 bit OS.");
            }
        }

        /// <summary>
        /// Rollback code. Called when an install operation fails.
        /// Removes the driver and its leftover files.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            ProcessStartInfo driverUtilityInfo = new ProcessStartInfo();

            driverUtilityInfo.CreateNoWindow = false;
            driverUtilityInfo.UseShellExecute = false;
            driverUtilityInfo.FileName = @"C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe";
            driverUtilityInfo.WindowStyle = ProcessWindowStyle.Hidden;
            driverUtilityInfo.Arguments = "/type b /action r /l OrbitReader20 ";
            try
            {
                // Start the process.
                using (Process process = Process.Start(driverUtilityInfo))
                {
                    process.WaitForExit();
                }
            }
            catch{}

            // Directory cleanup if not deleted
            if (System.IO.Directory.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20"))
            {
                System.IO.Directory.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20", true);
            }

            if (System.IO.File.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk"))
            {
                System.IO.File.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk");
            }

            // Base rollback runs last, after the driver and files are gone.
            base.Rollback(savedState);
        }

        /// <summary>
        /// Performs driver install through the driver utility.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            // Add driver install call
            ProcessStartInfo driverUtilityInfo = new ProcessStartInfo();

            driverUtilityInfo.CreateNoWindow = false;
            driverUtilityInfo.UseShellExecute = false;
            driverUtilityInfo.FileName = @"C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe";
            driverUtilityInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Registers the driver; when the tool can't be started, Install fails so the install
            // host rolls back instead of reporting success.
            driverUtilityInfo.Arguments = "/type b /action a /d OrbitReader20 /n OR20 /l OrbitReader20 /p USB /default";
            try
            {
                using (Process process = Process.Start(driverUtilityInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                throw new InstallException("The driver utility could not be started.", e);
            }
            
            // Base install runs after the tool so nested installers see the driver already
            // registered.
            base.Install(stateSaver);
        }

        /// <summary>
        /// Saves the custom parameters in an IDictionary.
        /// </summary>
        /// <param name="stateSaver">An IDictionary used to save the parameters.</param>
        /// <param name="customParameters">The parameters to save.</param>
		private void SaveCustomParametersInStateSaverDictionary(IDictionary stateSaver, CustomParameters customParameters)
		{
            // Overwrites an existing entry instead of calling Add, which would throw on a
            // duplicate key.
            if (stateSaver.Contains(CustomParameters.Keys.MyCustomParameter))
            {
                stateSaver[CustomParameters.Keys.MyCustomParameter] = customParameters.MyCustomParameter;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.MyCustomParameter, customParameters.MyCustomParameter);
            }

            if (stateSaver.Contains(CustomParameters.Keys.MyOtherCustomParameter))
            {
                stateSaver[CustomParameters.Keys.MyOtherCustomParameter] = customParameters.MyOtherCustomParameter;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.MyOtherCustomParameter, customParameters.MyOtherCustomParameter);
            }
        }

        /// <summary>
        /// Performs driver unintall and deletion of .jkm files.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Unistall
            ProcessStartInfo driverUtilityInfo = new ProcessStartInfo();

            driverUtilityInfo.CreateNoWindow = false;
            driverUtilityInfo.UseShellExecute = false;
            driverUtilityInfo.FileName = @"C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe";
            driverUtilityInfo.WindowStyle = ProcessWindowStyle.Hidden;
            driverUtilityInfo.Arguments = "/type b /action r /l OrbitReader20 ";
            try
            {
                using (Process process = Process.Start(driverUtilityInfo))
                {
                    process.WaitForExit();
                }
            }
            catch { }
            // Directory cleanup if not deleted
            if (System.IO.Directory.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20"))
            {
                System.IO.Directory.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\OrbitReader20", true);
            }

            if (System.IO.File.Exists(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk"))
            {
                System.IO.File.Delete(@"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\uninstaller.exe.lnk");
            }

            //delete .jkm files
            ManagementScope scope = new ManagementScope(@"\\.\root\cimv2");
            // The interactive user is read from WMI because the installer may run under another
            // account, where the current process identity would not name the logged-on user.
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");

            string domainUserName = string.Empty;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection queryObjects = searcher.Get())
            {
                // Only the last row is kept; Win32_ComputerSystem normally yields one row per machine.
                foreach (ManagementObject queryObj in queryObjects)
                {
                    // UserName is null when nobody is logged on interactively; Convert.ToString then
                    // gives an empty string, so username below ends up empty and the paths point under
                    // C:\Users\ directly.
                    domainUserName = Convert.ToString(queryObj["UserName"]);
                }
            }

            // Strips the domain part, e.g. "DOMAIN\jdoe" gives "jdoe"; with no backslash
            // LastIndexOf returns -1 and the whole string is kept.
            string username = domainUserName.Substring(domainUserName.LastIndexOf(@"\") + 1);

            // Profile folders are assumed to live under C:\Users\ and to be named after the
            // account; a renamed or relocated profile is missed and its files stay.
            if (System.IO.File.Exists(@"C:\Users\" + username + @"\AppData\Roaming\Freedom Scientific\JAWS\18.0\Settings\enu\Default.jkm"))
            {
                System.IO.File.Delete(@"C:\Users\" + username + @"\AppData\Roaming\Freedom Scientific\JAWS\18.0\Settings\enu\Default.jkm");
            }

            if (System.IO.File.Exists(@"C:\Users\" + username + @"\AppData\Roaming\Freedom Scientific\JAWS\18.0\Settings\VoiceProfiles\Default.jkm"))
            {
                System.IO.File.Delete(@"C:\Users\" + username + @"\AppData\Roaming\Freedom Scientific\JAWS\18.0\Settings\VoiceProfiles\Default.jkm");
            }

            // Base uninstall runs last, after driver removal and file cleanup.
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Prints a message via MessageBox.
        /// </summary>
        private void PrintMessage(string message)
        {
            TopMostMessageBox.Show(message, "OrbitReader20 Installer", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Method that iterates through the Context contents and pops them out into 
        /// a simple message box. 
        /// </summary>
        private void DumpContext()
        {
            System.Text.StringBuilder outputMessage = new System.Text.StringBuilder();
            outputMessage.Append("Contents of Context.Parameters:\r\n");
            // Lists every parameter passed to the installer context, one per line, for inspection.
            foreach (string key in Context.Parameters.Keys)
            {
                outputMessage.AppendFormat("\tKey: {0} = {1}\r\n", key, Context.Parameters[key]);
            }
            MessageBox.Show(outputMessage.ToString(), "Contents of the Installer context.", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent, so it is null only if construction
            // failed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        public static class TopMostMessageBox
        {
            public static DialogResult Show(string message)
            {
                return Show(message, string.Empty, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title)
            {
                return Show(message, title, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
            {
                // A 1x1 hidden owner form lets the message box be forced on top of the installer's
                // windows.
                using (var topmostForm = new Form() { Size = new System.Drawing.Size(1, 1), StartPosition = FormStartPosition.Manual })
                {
                    System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
                    // Places the owner just off the visible desktop so it is not seen; note the X
                    // is taken from Bottom and the Y from Right.
                    topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);
                    topmostForm.Show();
                    topmostForm.Focus();
                    topmostForm.BringToFront();
                    // TopMost is set after Show so the window handle exists and the owner is
                    // raised above other top-most windows.
                    topmostForm.TopMost = true;
                    DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);
                    topmostForm.Dispose();
                    return result;
                }
            }
        }
    }
}
