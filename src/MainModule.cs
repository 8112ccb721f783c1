/*
 * Starts a Windows Forms application behind a named mutex, so a second copy that cannot take the
 * mutex shows a message and exits. On startup it shows a splash form, then the main form, closes
 * the splash, and runs the message pump until the main form closes. Any exception during startup
 * or the pump is written to a crash log, the splash is closed, and the user is told the
 * application will end. SplashForm is a borderless, topmost, centered window that shows an
 * embedded image.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Belvelor.NetGenie.Studio;

namespace Belvelor.NetGenie.UI
{
	public class MainModule
	{
		static MainForm mainForm;
		static SplashForm splashForm;
		static ApplicationContext appContext;
		/// <summary>
		/// Held in a static field so the mutex object stays reachable for as long as Main runs.
		/// </summary>
		static Mutex UI_Mutex;
	    /// <summary>
	    /// Looks for another process with this process's name whose main module path equals this
	    /// assembly's location, with forward slashes turned into backslashes. Returns the first
	    /// match, or null if there is none.
	    /// </summary>
	    public static System.Diagnostics.Process RunningInstance() 
		{
	        System.Diagnostics.Process current                  = System.Diagnostics.Process.GetCurrentProcess();
	        System.Diagnostics.Process[] processes              = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);
	
	        //Loop through the running processes in with the same name 
	        foreach (System.Diagnostics.Process process in processes) 
			{ 
	            //Ignore the current process 
	            if (process.Id != current.Id) 
				{ 
	                //Make sure that the process is running from the exe file. 
	                if (System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName) 
					{
	                    //Return the other process instance.
						return process;
					}	
	            } 
	        } 
	
	        //No other instance was found, return null.
			return null;		
		}
		[STAThread]
		static void Main() 
		{
			UI_Mutex 				= new Mutex(false, "UIMutex");
			// A zero timeout returns at once, and false means another holder owns the mutex.
			if (UI_Mutex.WaitOne(0, false))
			{
				try
				{	
					//Create ApplicationContext									
					appContext 			= new ApplicationContext();				
		
					//	Create SplashForm
					splashForm 			= new SplashForm();				
					splashForm.ShowInTaskbar = false;
					splashForm.Show();				
					// Lets the splash paint before the MainForm constructor occupies the UI
					// thread.
					Application.DoEvents ();

					//	Create MainForm
					mainForm 			= new MainForm();				
					mainForm.Show();				
					Application.DoEvents ();				

					//	Close the SplashForm
					splashForm.Close();				
													
					// assign a main form, when it closes the app exits
					appContext.MainForm = mainForm; 

					// A main form that closed or disposed itself while starting up is treated as a
					// startup failure and handled in the catch below.
					if (appContext.MainForm == null || appContext.MainForm.IsDisposed) 
					{
						throw new Exception("Main Form disposed");
					}

					// Start the Main message pump
					Application.Run(appContext);
				}
				catch (System.Exception ex)
				{
					// The path is relative to the working directory, and FileMode.Create replaces
					// any earlier log.
					// Save the Error Messages into a Text File
					StreamWriter pLogFile	= new StreamWriter(File.Open("../CRASH_ERROR.txt", FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
					pLogFile.WriteLine		("####################################################");
					pLogFile.WriteLine		("ERROR:"+ DateTime.Now.ToLongTimeString() + 
															  ":MainFunction: Error in Main" + ex + " " + ex.StackTrace);														  
					pLogFile.WriteLine		("####################################################");
					pLogFile.WriteLine		("");
					pLogFile.Flush			();
					pLogFile.Close			();
					
					// The splash may still be open if the failure happened before the normal close
					// call.
					if (splashForm != null) 
					{
						splashForm.Close();
					}

					MessageBox.Show("An unrecoverable Error occurred in the Application. SmartRover will terminate now.", "Unrecoverable Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Only an exit code of 2 is rewritten; any other value is left as it is.
					if (Environment.ExitCode == 2) 
					{
						Environment.ExitCode	= 5;
					}

					Application.Exit();

				}
			}
			else
			{
				MessageBox.Show("SmartRover appears to be running already. It could be running in the background, please see the system tray icon near the clock. It is also possible that it is running with a different user who is also logged in the machine. Please close that instance and try again", "SmartRover already Running");
				Application.Exit();

			}
		}
	}

	/// <summary>
	/// Has no close logic of its own, so MainModule must close it once the main form is shown.
	/// </summary>
	public class SplashForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox Pic_DorleLia;
		private System.Windows.Forms.Panel Panel_Splash;
		private System.ComponentModel.IContainer components;

		public SplashForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on explicit disposal, not when called from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Panel_Splash = new System.Windows.Forms.Panel();
			this.Panel_Splash.SuspendLayout();

			this.Pic_DorleLia = new System.Windows.Forms.PictureBox();

			this.SuspendLayout();

			this.Pic_DorleLia.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Pic_DorleLia.Image = new System.Drawing.Bitmap(typeof(SplashForm).Assembly.GetManifestResourceStream("Belvelor.NetGenie.UI.logo.png"));
			this.Pic_DorleLia.Location = new System.Drawing.Point(0, 0);
			this.Pic_DorleLia.Name = "Pic_DorleLia";
			this.Pic_DorleLia.Size = new System.Drawing.Size(498, 372);
			this.Pic_DorleLia.TabIndex = 6;
			this.Pic_DorleLia.TabStop = false;
			//
			// Panel_Splash
			//
			this.Panel_Splash.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(254)), ((System.Byte)(197)));
			this.Panel_Splash.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Panel_Splash.Controls.AddRange(new System.Windows.Forms.Control[] {this.Pic_DorleLia});
			this.Panel_Splash.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Panel_Splash.Name = "Panel_Splash";
			this.Panel_Splash.Size = new System.Drawing.Size(498, 200);
			this.Panel_Splash.TabIndex = 7;
			this.Pic_DorleLia.Invalidate();			

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(496, 198);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.Panel_Splash});
			this.Name = "SplashForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.TopMost = true;
			this.BackColor = System.Drawing.Color.Honeydew;
			this.Panel_Splash.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void SplashForm_Load(object sender, System.EventArgs e)
		{

		}
	}
}
