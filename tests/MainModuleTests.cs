using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Belvelor.NetGenie.Studio;
using Xunit;

namespace Belvelor.NetGenie.UI.Tests
{
	// One class, so that xunit runs these one at a time: each starts the program's own Main.
	public class MainModuleTests
	{
		static Thread StartMain()
		{
			MethodInfo main = typeof(MainModule).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			Thread thread = new Thread(() => main.Invoke(null, null));
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		static Form[] OpenForms()
		{
			// The UI thread may change the collection while this thread reads it.
			while (true)
			{
				try
				{
					return Application.OpenForms.Cast<Form>().ToArray();
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		static Form WaitForForm(Func<Form, bool> match)
		{
			for (int i = 0; i < 300; i++)
			{
				Form form = OpenForms().FirstOrDefault(match);
				if (form != null)
				{
					return form;
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("The form did not open");
		}

		static void CloseAndJoin(Form form, Thread thread)
		{
			form.Invoke((MethodInvoker)form.Close);
			Assert.True(thread.Join(10000), "Main did not return");
		}

		[Fact]
		public void MainOpensMainWindowAfterSplashAndReturnsWhenItCloses()
		{
			Thread thread = StartMain();
			Form mainForm = WaitForForm(f => f is MainForm && f.Visible && !OpenForms().OfType<SplashForm>().Any());
			CloseAndJoin(mainForm, thread);
		}

		[Fact]
		public void SecondCopyIsWarnedAndOpensNoMainWindow()
		{
			// Under Mono a named mutex is seen only inside one process, so this process holds it.
			ManualResetEvent held = new ManualResetEvent(false);
			ManualResetEvent release = new ManualResetEvent(false);
			Thread holder = new Thread(() =>
			{
				Mutex mutex = new Mutex(false, "UIMutex");
				try
				{
					mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// Left by an earlier test's Main thread; the wait still took it.
				}
				held.Set();
				release.WaitOne();
				mutex.ReleaseMutex();
			});
			holder.Start();
			held.WaitOne();

			Thread thread = StartMain();
			Form box = WaitForForm(f => f.Text.EndsWith("already Running"));
			Assert.Empty(OpenForms().OfType<MainForm>());
			CloseAndJoin(box, thread);

			release.Set();
			holder.Join();
		}

		[Fact]
		public void StartupFailureIsWrittenToCrashLogAboveWorkingFolder()
		{
			string parent = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(MainModule).Assembly.Location + "\"");
			start.WorkingDirectory = Directory.CreateDirectory(Path.Combine(parent, "work")).FullName;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			// With no display the forms cannot be made.
			start.EnvironmentVariables.Remove("DISPLAY");
			using (Process process = Process.Start(start))
			{
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				Assert.True(process.WaitForExit(60000), "The program did not exit");
			}

			string log = File.ReadAllText(Path.Combine(parent, "CRASH_ERROR.txt"));
			Assert.Contains("ERROR:", log);
			Assert.Contains("Error in Main", log);
			Directory.Delete(parent, true);
		}
	}
}
