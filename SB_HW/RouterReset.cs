/*
 * Reboots a router through its web interface by driving an Edge browser with Selenium. Execute
 * opens the router's home page, clicks the settings element, enters the password in the login
 * popup, and waits for the quick-setup page. It then opens the reboot page, clicks the reboot
 * button, confirms, and waits for the home page to come back. The result is true only when both
 * the login link and the confirmation link were found and clicked; the two waits end after ten
 * seconds without changing the result. Any exception yields false.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Edge;
using System;
using System.Drawing;
using System.Threading;

namespace SB_HW
{
    public static class RouterReset
    {
        /// <summary>
        /// ipAddr is put verbatim in front of each page path, so it must include the scheme and end
        /// with a slash.
        /// </summary>
        public static bool Execute(string ipAddr, string id, string password)
        {
            bool isOk = false;
            try
            {
                EdgeOptions op = new EdgeOptions();
                // Removes the enable-logging switch from the command line the browser is started
                // with.
                op.AddExcludedArgument("enable-logging");
                // Disposing the driver at the end of this block closes the browser, whether the
                // steps succeed or throw.
                using (IWebDriver driver = new EdgeDriver(op))
                {
                    driver.Manage().Window.Size = new Size(800, 600);
                    driver.Manage().Window.Position = new Point(0, 0);

                    string url = ipAddr + "html/home.html";
                    driver.Navigate().GoToUrl(url);

                    IWebElement item = driver.FindElement(By.Id("settings"));
                    item.Click();

                    // ログイン
                    item = driver.FindElement(By.Id("password"));
                    item.SendKeys(password);

                    IWebElement pop_login = driver.FindElement(By.Id("pop_login"));
                    // The login link is matched by its visible text; if none matches, isOk stays
                    // false and every later step is skipped.
                    foreach (IWebElement srch in pop_login.FindElements(By.TagName("a")))
                    {
                        if (srch.Text == "ログイン")
                        {
                            srch.Click();
                            isOk = true;
                            break;
                        }
                    }

                    // ログイン待ち
                    if (isOk)
                    {
                        // Polls the current URL every 100 ms for up to 10 seconds; a timeout is
                        // not treated as a failure.
                        DateTime dt = DateTime.Now.AddSeconds(10);
                        while (dt > DateTime.Now)
                        {
                            url = driver.Url;

                            if (url == ipAddr + "html/quicksetup.html")
                            {
                                break;
                            }

                            Thread.Sleep(100);
                        }
                    }

                    // 再起動
                    if (isOk)
                    {
                        // Reset so that success from here on depends only on the confirmation link
                        // being clicked.
                        isOk = false;
                        url = ipAddr + "html/reboot.html";
                        driver.Navigate().GoToUrl(url);

                        // Fixed one-second pause before the reboot button is looked up on the
                        // newly opened page.
                        Thread.Sleep(1000);
                        url = driver.Url;

                        item = driver.FindElement(By.Id("button_reboot"));
                        item.Click();

                        IWebElement pop_confirm = driver.FindElement(By.Id("pop_confirm"));
                        foreach (IWebElement srch in pop_confirm.FindElements(By.TagName("a")))
                        {
                            if (srch.Text == "はい")
                            {
                                srch.Click();
                                isOk = true;
                                break;
                            }
                        }
                    }

                    // 再起動待ち
                    if (isOk)
                    {
                        DateTime dt = DateTime.Now.AddSeconds(10);
                        while (dt > DateTime.Now)
                        {
                            url = driver.Url;

                            if (url == ipAddr + "html/home.html")
                            {
                                break;
                            }

                            Thread.Sleep(100);
                        }
                    }

                }


            }
            catch (Exception)
            {
                // FindElement throws when an element is absent, so a missing element ends here and
                // returns false.
                isOk = false;
            }

            return isOk;
        }
    }
}
