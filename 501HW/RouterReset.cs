/*
 * Automates a router's web interface through an Internet Explorer COM instance to log in and
 * trigger a reboot. Execute resets the shared static state, opens the home page and pumps Windows
 * messages until a stop flag is set. IE's DocumentComplete handler moves through the pages by
 * matching the loaded URL, while a 250 ms timer counts down a timeout. The run stops on IE's
 * OnQuit event or on the timeout; Execute then closes IE if it is still open, writes the buffered
 * log lines to log4net and returns whether the reboot confirmation was clicked. All state is
 * static, so only one run can be in progress at a time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Timers;
using log4net;
using mshtml;
using SHDocVw;

namespace _501HW
{
    public static class RouterReset
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static System.Timers.Timer timer1;
        private static SHDocVw.InternetExplorer IE;
        private static string _url;
        private static string _id;
        private static string _password;
        enum State
        {
            None,
            Start,
            Login,
            Setup,
        }
        static State state = State.None;
        private static int ie_quit_count;
        private static int wait;
        private static bool ie_quit;
        static bool exit = false;
        /// <summary>
        /// Timeout budget in timer ticks; at 250 ms per tick, the reset value 80 gives about 20
        /// seconds.
        /// </summary>
        static int timeover = 80;
        /// <summary>
        /// Set only after the confirmation link on the reboot page is clicked; Execute returns it,
        /// and the home and index handlers use it to close IE once the router comes back.
        /// </summary>
        static bool is_reboot = false;
        /// <summary>
        /// Lines are collected here during a run and passed to the logger only after the wait loop
        /// ends.
        /// </summary>
        static List<string> _log;
        /// <summary>
        /// ルーターを再起動する
        /// </summary>
        /// <param name="ipAddr">アドレス（末尾は/）</param>
        /// <param name="id">なし</param>
        /// <param name="password">ログインパスワード</param>
        /// <returns>true：再起動した、false：失敗</returns>
        public static bool Execute(string ipAddr, string id, string password)
        {
            // ipAddr is joined directly with relative page paths and compared by exact string
            // against IE's LocationURL, so it must end with a slash and match the form IE reports.
            _url = ipAddr;
            _id = id;
            _password = password;
            _log = new List<string>();
            // Each field is reset because the class is static and values from a previous call
            // would otherwise carry over.
            state = State.Start;
            exit = false;
            ie_quit = false;
            is_reboot = false;
            timeover = 80;

            // Handlers are attached before Navigate so the first DocumentComplete is not missed.
            IE = new SHDocVw.InternetExplorer();
            IE.DocumentComplete += IE_DocumentComplete;
            IE.OnQuit += IE_OnQuit;
            timer1 = new System.Timers.Timer(250);
            timer1.Elapsed += timer1_Elapsed;
            timer1.Start();
            IE.Navigate(_url + "html/home.html");

            // DoEvents lets IE's COM events be dispatched while this thread waits; the loop ends
            // only when OnQuit or the timeout sets exit.
            while (!exit)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            timer1.Stop();
            // If IE already closed itself, the second Quit is skipped.
            if (!ie_quit)
            {
                IE.Quit();
            }
            foreach (string line in _log)
            {
                Logger.Info(line);
            }
            return is_reboot;
        }
        /// <summary>
        /// タイマーイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            // wait drops by one per tick, and the reboot click below runs only on the tick that
            // brings it to zero while state is Setup.
            if (wait > 0)
            {
                wait--;
                if (wait == 0)
                {
                    if (state == State.Setup)
                    {
                        // リブートボタンをクリック
                        var doc = IE.Document as IHTMLDocument3;
                        var elem = doc.getElementById("system");
                        if (elem != null)
                        {
                            elem.click();

                            var elem_reboot = doc.getElementById("reboot") as mshtml.IHTMLElement2;
                            if (elem_reboot != null)
                            {
                                // Only the first anchor inside the reboot element is clicked.
                                foreach (IHTMLElement elem1 in elem_reboot.getElementsByTagName("a"))
                                {
                                    elem1.click();
                                    _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " reboot");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // This runs on every tick whatever the page progress; after 80 ticks exit is set, and
            // Execute returns with is_reboot unchanged.
            timeover--;
            if (timeover <= 0)
            {
                exit = true;
                _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " タイムアウト");
            }
            if (ie_quit_count > 0)
            {
                ie_quit_count--;
            }
        }
        /// <summary>
        /// 引数あり、戻り値なしデリゲート
        /// </summary>
        /// <param name="pDisp"></param> 
        /// <param name="URL"></param>
        private static void IE_DocumentComplete(object pDisp, ref object URL)
        {
            try
            {
                // The local variable shadows the static field and refers to the browser that
                // raised the event; senders of other types are ignored.
                var IE = pDisp as SHDocVw.InternetExplorer;
                
                if (IE != null)
                {
                    _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " DocumentComplete:" + IE.LocationURL);
                    // The home page loads twice: first to log in, then again after the router
                    // restarts, when is_reboot is already true.
                    if (IE.LocationURL == _url+"html/home.html")
                    {
                        if (is_reboot)
                        {
                            IE.Quit();
                            return;
                        }

                        var doc = IE.Document as IHTMLDocument3;
                        var elem = doc.getElementById("settings");
                        if (elem != null)
                        {
                            _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " setting");
                            elem.click();
                        }
                        // The password is written into the field's value attribute before the
                        // login link is clicked, so the login uses it.
                        var elem_password = doc.getElementById("password");
                        if (elem_password != null)
                        {
                            elem_password.setAttribute("value", _password);
                        }
                        var elem1 = doc.getElementById("pop_login") as mshtml.IHTMLElement2;

                        if (elem1 != null)
                        {
                            // The login link is chosen by its visible text, not by id; if no
                            // anchor matches, nothing is clicked and the run ends at the timeout.
                            foreach (IHTMLElement elem2 in elem1.getElementsByTagName("a"))
                            {
                                if (elem2.innerText == "ログイン")
                                {
                                    elem2.click();
                                    _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " ログイン");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // When the login popup is missing, the page body is saved as UTF-8 to
                            // home.html in the working directory, overwriting any earlier copy.
                            using (System.IO.FileStream fs = new System.IO.FileStream("home.html",
                                System.IO.FileMode.Create))
                            {
                                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, Encoding.UTF8))
                                {
                                    var d = IE.Document as IHTMLDocument2;
                                    sw.WriteLine(d.body.outerHTML);
                                }
                            }

                        }
                    }
                    else if(IE.LocationURL == _url + "html/quicksetup.html" || IE.LocationURL== _url + "html/wlanbasicsettings.html")
                    {
                        // Reaching either of these pages means the login succeeded, so the browser
                        // goes straight to the reboot page.
                        IE.Navigate(_url + "html/reboot.html");
                        _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " リブート");
                    }
                    else if (IE.LocationURL == _url + "html/reboot.html")
                    {
                        var doc = IE.Document as IHTMLDocument3;
                        {
                            // Clicking the reboot button shows a confirmation popup; the link with
                            // the matching text inside pop_confirm must then be clicked, and only
                            // that sets is_reboot.
                            var elem_reboot = doc.getElementById("button_reboot");
                            if (elem_reboot != null)
                            {
                                elem_reboot.click();
                            }

                            var pop_confirm = doc.getElementById("pop_confirm") as mshtml.IHTMLElement2;
                            if (pop_confirm != null)
                            {
                                foreach (IHTMLElement elem2 in pop_confirm.getElementsByTagName("a"))
                                {
                                    if (elem2.innerText == "はい")
                                    {
                                        elem2.click();
                                        _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " はい");
                                        is_reboot = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (IE.LocationURL.IndexOf(@"/html/index.html") >= 0)
                    {
                        // This page is matched by substring rather than equality; before the
                        // reboot it is only logged, and after it IE is closed, which raises OnQuit
                        // and ends Execute.
                        if (is_reboot)
                        {
                            IE.Quit();
                            _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " 終了");
                            return;
                        }
                    }
                    else
                    {
                        _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " 想定外のURL");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null document from a failed cast, is logged and
                // swallowed, which leaves the timeout to end the run.
                _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " Exception:" + ex.Message);
            }
        }
        ///<summary>
        /// 引数なし、戻り値なしデリゲート
        /// </summary>
        private static void IE_OnQuit()
        {

            exit = true;
            // ie_quit tells Execute not to call Quit on a browser that has already closed.
            ie_quit = true;
            _log.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + " IE_OnQuit");
        }

    }


}
