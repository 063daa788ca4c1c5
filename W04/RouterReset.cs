/*
 * Drives an Internet Explorer COM object through a router's web pages to log in and press the
 * reboot button, and returns whether the reboot was confirmed. Execute stores the address and
 * credentials in static fields, starts a 250 ms timer and navigates to the address. The
 * DocumentComplete handler then acts on each loaded page according to its URL: it fills and
 * submits the login form, moves from the status page to the reboot page, and clicks the reboot
 * button and the confirmation popup. Execute pumps messages until exit is set, either when IE
 * quits or when the timer's countdown runs out. All state is static, so calls to Execute must not
 * overlap.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using log4net;
using SHDocVw;
using mshtml;
using System.Windows.Forms;
using System.Threading;
using System.Timers;

namespace W04
{
	public static class RouterReset
	{
		/// <summary>
		/// Records how far the sequence has got: Execute sets Start, and the reboot page handler
		/// sets Reboot.
		/// </summary>
		enum State
		{
			None, //未使用
			Start, //Setup
			Login, //login
			Setup, //再設定
			Reboot, //再起動
		}
		// define the event handlers
		static void IE_DocumentComplete(
			object pDisp, ref object URL)
		{
			// Any sender that isn't the InternetExplorer object makes this null, and the event is
			// then ignored.
			InternetExplorer w = pDisp as InternetExplorer;

			if (w != null)
			{
				Logger.Info("DocumentComplete:"+w.LocationURL);

				// Pages are recognised by a substring of the current URL, so any host or query
				// part around the path is ignored.
				if (w.LocationURL.IndexOf("html/login.htm") >= 0)
				{
					// Once the reboot has been confirmed, the page is not handled again; Quit
					// raises OnQuit, which sets exit and ends the wait in Execute.
					if (is_reboot)
					{
						w.Quit();
						return;
					}
					IHTMLDocument3 d = w.Document as IHTMLDocument3;
					IHTMLElement e = d.getElementById("user_type");
					if (e != null)
					{
						// The form is filled through value attributes before the login button is
						// clicked; a missing field is skipped and does not stop the login.
						e.setAttribute("value", _id);
						Logger.Info("User:" + _id);
					}

					IHTMLElement f = d.getElementById("input_password");
					if (f != null)
					{
						f.setAttribute("value", _password);
						Logger.Info("Pass:********");
					}

					IHTMLElement g = d.getElementById("login");
					if (g != null)
					{
						Logger.Info("login click");
						g.click();
					}
					else
					{
						// With no login button there is nothing to submit, so IE is closed and
						// Execute returns false.
						w.Quit();
					}
				}
				else if (w.LocationURL.IndexOf("html/status.htm") >= 0)
				{
					//次回のリブート処理の設定
					if (is_reboot)
					{
						w.Quit();
						return;
					}
					// Type.Missing marks each optional COM argument of Navigate as omitted.
					object flags = Type.Missing;
					object targetFrameName = Type.Missing;
					object postData = Type.Missing;
					object headers = Type.Missing;
					// The path is appended to _url as it is, so the address given to Execute has
					// to end with a slash for the two parts to join.
					w.Navigate(_url+ "html/reboot.htm", ref flags, ref targetFrameName, ref postData, ref headers);
				}
				else if (w.LocationURL.IndexOf("html/reboot.htm") >= 0)
				{
					IHTMLDocument3 d = w.Document as IHTMLDocument3;
					IHTMLElement b = d.getElementById("button_reboot");
					if(b != null)
					{
						b.click();
						state = State.Reboot;
						Logger.Info("reboot click");
					}

					//お待ちください（ポップアップ）
					for(int i= 0;i<20;i++)
					{
						// Waits about 2 seconds (20 × 100 ms) while pumping messages, so the
						// confirmation popup has time to appear before it is looked up.
						System.Threading.Thread.Sleep(100);
						Application.DoEvents();
					}

					IHTMLElement p = d.getElementById("pop_confirm");
					if (p != null)
					{
						p.click();
						// This is the only place that sets the value Execute returns, so Execute
						// returns true only when the popup was found and clicked.
						is_reboot = true;
						Logger.Info("pop confirm click");
					}
				}
			}
		}
		/// <summary>
		/// Set by IE_OnQuit and by the timer, and polled by the loop in Execute.
		/// </summary>
		static bool exit = false;
		/// <summary>
		/// 80 ticks of 250 ms, about 20 seconds, before Execute stops waiting; Execute restores
		/// this value on each call.
		/// </summary>
		static int timeover = 20 * 4;

		static void IE_OnQuit()
		{
			exit = true;
			// Tells Execute that IE has already closed, so it does not call Quit on it again.
			ie_quit = true;
		}
		/// <summary>
		/// Runs every 250 ms on a thread-pool thread, because the System.Timers.Timer has no
		/// synchronizing object.
		/// </summary>
		static void timer1_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (wait > 0)
			{
				wait--;
				if (wait == 0)
				{
					// When the wait countdown reaches zero in the Setup state, clicks the system
					// element and then only the first link inside the reboot element.
					if (state == State.Setup)
					{
						IHTMLDocument3 d = IE.Document as IHTMLDocument3;
						IHTMLElement e1 = d.getElementById("system");
						if (e1 != null)
						{
							e1.click();

							//reboot
							IHTMLElement2 e2 = d.getElementById("reboot") as IHTMLElement2;
							if (e2 != null)
							{
								foreach (IHTMLElement e3 in e2.getElementsByTagName("a"))
								{
									e3.click();
									break;
								}
							}
						}
					}
				}
			}
			// With the initial 80, exit is set on the 80th tick.
			timeover--;
			if (timeover <= 0)
			{
				exit = true;
			}
			if (ie_quit_count > 0)
			{
				ie_quit_count--;
			}
		}
		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private static InternetExplorer IE = null;
		private static System.Timers.Timer timer1;
		static State state = State.None;

		private static string _url;
		private static string _id;
		private static string _password;
		private static int ie_quit_count = 0;
		private static int wait = 0;
		 
		static bool ie_quit = false;
		static bool is_reboot = false;

		/// <summary>
		/// Blocks the caller until the sequence finishes or times out; every run flag is reset
		/// first, so the result does not depend on earlier calls.
		/// </summary>
		public static bool Execute(string ipAddr, string id, string password)
		{
			_url = ipAddr;
			_id = id;
			_password = password;
			state = State.Start;
			exit = false;
			ie_quit = false;
			is_reboot = false;
			timeover = 20 * 4;

			IE = new InternetExplorer();
			// The handlers are attached before Navigate, so the first page's DocumentComplete is
			// handled.
			IE.DocumentComplete += IE_DocumentComplete;
			IE.OnQuit += IE_OnQuit;
			timer1 = new System.Timers.Timer(250);
			timer1.Elapsed += timer1_Elapsed;
			timer1.Start();
			IE.Navigate(_url);

			// Pumps the calling thread's messages every 100 ms until exit is set.
			while (!exit)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}
			timer1.Stop();
			// On timeout IE is still open and is closed here; if it quit on its own, Quit is
			// skipped.
			if (!ie_quit)
			{
				IE.Quit();
			}
			return is_reboot;
		}
	}
}
namespace SHDocVw
{
	/// <summary>
	/// Signatures of the two browser events RouterReset subscribes to.
	/// </summary>
	[TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler")]
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In][MarshalAs(UnmanagedType.Struct)] ref object URL);
	[TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents2_OnQuitEventHandler")]
	public delegate void DWebBrowserEvents2_OnQuitEventHandler();
	[ComImport]
	[Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
	[TypeIdentifier]
	public interface IWebBrowser
	{
	}
	/// <summary>
	/// The CoClass attribute lets `new InternetExplorer()` create an InternetExplorerClass instance
	/// through this interface.
	/// </summary>
	[ComImport]
	[Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
	[CoClass(typeof(InternetExplorerClass))]
	[TypeIdentifier]
	public interface InternetExplorer : IWebBrowser2
	{
		event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
		event DWebBrowserEvents2_OnQuitEventHandler OnQuit;
	}
	[ComImport]
	[DefaultMember("Name")]
	[Guid("0002DF05-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface IWebBrowserApp : IWebBrowser
	{
		[DispId(0)]
		new string Name
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
	//
	// 概要:
	//     The WebBrowser2 object is an In-Process Server (DLL) that provides the browsing
	//     functionality for an Internet Explorer Web browser.
	[ComImport]
	[DefaultMember("Name")]
	[Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
	[TypeIdentifier]
	public interface IWebBrowser2 : IWebBrowserApp
	{
		/// <summary>
		/// The optional arguments are ref object, which is why callers pass Type.Missing variables
		/// instead of leaving them out.
		/// </summary>
		[DispId(104)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Navigate([In][MarshalAs(UnmanagedType.BStr)] string URL, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Flags, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PostData, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Headers);

		/// <summary>
		/// Returned as a plain IDispatch object; RouterReset casts it to IHTMLDocument3 to search
		/// by id.
		/// </summary>
		[DispId(203)]
		object Document { [DispId(203)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(211)]
		string LocationURL { [DispId(211)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(300)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Quit();

		[DispId(0)]
		new string Name
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(402)]
		bool Visible
		{
			[DispId(402)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(402)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}
	}
}
