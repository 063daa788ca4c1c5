// Stand-in for Internet Explorer, a host program these machines lack: the class that
// `new InternetExplorer()` creates. It drives Debian's Chromium through Selenium (the stand-in Edge
// driver, found through SE_MANAGER_PATH) and gives the project's code what IE's automation object
// gives it: Navigate, LocationURL, the page's DOM through mshtml's interfaces, Visible and Quit, and
// the DocumentComplete event once for each page that finishes loading and OnQuit when it quits.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mshtml;
using OpenQA.Selenium;
using OpenQA.Selenium.Edge;

namespace SHDocVw
{
    public class InternetExplorerClass : InternetExplorer
    {
        private readonly IWebDriver driver;
        private bool quit;

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_OnQuitEventHandler OnQuit;

        public InternetExplorerClass()
        {
            EdgeOptions options = new EdgeOptions();
            options.AddExcludedArgument("enable-logging");
            driver = new EdgeDriver(options);
            new Thread(WatchDocuments) { IsBackground = true }.Start();
        }

        public string Name { get { return "Internet Explorer"; } }

        /// <summary>
        /// Visible only stores the value in this stub, whereas setting it on Internet Explorer
        /// shows or hides the browser window.
        /// </summary>
        public bool Visible { get; set; }

        public string LocationURL { get { lock (this) return driver.Url; } }

        public object Document { get { return new HTMLDocument(this); } }

        /// <summary>
        /// Flags, TargetFrameName, PostData and Headers are ignored in this stub, so no POST data
        /// or extra headers are sent, unlike Internet Explorer's Navigate.
        /// </summary>
        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            lock (this) driver.Navigate().GoToUrl(URL);
        }

        public void Quit()
        {
            lock (this)
            {
                if (quit) return;
                quit = true;
                driver.Quit();
            }
            if (OnQuit != null) OnQuit();
        }

        // IE の DOM 呼び出しと同じく、隠れた要素にも働く
        internal object Script(string script, params object[] args)
        {
            lock (this) return ((IJavaScriptExecutor)driver).ExecuteScript(script, args);
        }

        // 読み込みを終えたページごとに一度 DocumentComplete を起こす
        private void WatchDocuments()
        {
            while (true)
            {
                Thread.Sleep(100);
                lock (this)
                {
                    if (quit) return;
                    object URL;
                    try
                    {
                        if (!(bool)Script("if (document.readyState != 'complete' || window.documentCompleted) return false; return window.documentCompleted = true;")) continue;
                        URL = driver.Url;
                    }
                    catch (WebDriverException)
                    {
                        continue;
                    }
                    if (DocumentComplete != null) DocumentComplete(this, ref URL);
                }
            }
        }
    }

    internal class HTMLDocument : IHTMLDocument2, IHTMLDocument3
    {
        private readonly InternetExplorerClass ie;

        public HTMLDocument(InternetExplorerClass ie) { this.ie = ie; }

        public IHTMLElement body { get { return HTMLElement.Of(ie, ie.Script("return document.body;")); } }

        public IHTMLElement getElementById(string v) { return HTMLElement.Of(ie, ie.Script("return document.getElementById(arguments[0]);", v)); }
    }

    internal class HTMLElement : IHTMLElement, IHTMLElement2
    {
        private readonly InternetExplorerClass ie;
        private readonly object element;

        private HTMLElement(InternetExplorerClass ie, object element) { this.ie = ie; this.element = element; }

        public static HTMLElement Of(InternetExplorerClass ie, object element) { return element == null ? null : new HTMLElement(ie, element); }

        /// <summary>
        /// lFlags is ignored in this stub, whereas in MSHTML it controls whether the attribute name
        /// is matched case-sensitively.
        /// </summary>
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) { ie.Script("arguments[0].setAttribute(arguments[1], arguments[2]);", element, strAttributeName, AttributeValue); }

        public void click() { ie.Script("arguments[0].click();", element); }

        public string innerText { get { return (string)ie.Script("return arguments[0].innerText;", element); } }

        public string outerHTML { get { return (string)ie.Script("return arguments[0].outerHTML;", element); } }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            var elements = (IEnumerable)ie.Script("return arguments[0].getElementsByTagName(arguments[1]);", element, v);
            return new HTMLElementCollection(elements.Cast<object>().Select(e => Of(ie, e)).ToList());
        }
    }

    internal class HTMLElementCollection : IHTMLElementCollection
    {
        private readonly List<HTMLElement> elements;

        public HTMLElementCollection(List<HTMLElement> elements) { this.elements = elements; }

        public IEnumerator GetEnumerator() { return elements.GetEnumerator(); }

        /// <summary>
        /// Only name is used, as an integer position, and index is ignored; in MSHTML a string name
        /// also selects elements by id or name.
        /// </summary>
        public object item(object name, object index) { return elements[(int)name]; }
    }
}
