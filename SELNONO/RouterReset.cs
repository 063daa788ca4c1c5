/*
 * Drives an Edge browser through a router's web admin pages to perform an all-reset: open home,
 * request settings (which leads to login), log in, open the save/erase page, click the all-reset
 * input, then confirm the yes and OK dialogs. Each page step navigates and then polls driver.Url
 * every 100 ms for up to 10 seconds, comparing it against ipAddr plus an index.html fragment. A
 * timeout does not stop the sequence; it just moves on to the next step. The result is true only
 * when the reset input was found and clicked and no exception escaped afterwards.
 */
using System;
using System.Drawing;
using OpenQA.Selenium;
using OpenQA.Selenium.Edge;

namespace SELNONO
{
    public static class RouterReset
    {
        // 機能：ルーターをリセットする
        // 引数： - ipAddr    ipアドレス
        //        - id        なし
        //        - password  ログインパスワード
        // 戻り値： true：成功、false：失敗
        public static bool Execute(string ipAddr, string id, string password)
        {
            // ret is reused. The login step sets it, but it is cleared again before the reset
            // step, so only the reset-button search and later exceptions decide the return value.
            bool ret = false;

            try
            {
                EdgeOptions options = new EdgeOptions();
                // Drops the default enable-logging switch from the arguments Edge is launched
                // with.
                options.AddExcludedArgument("enable-logging");

                // The using block disposes the driver at its end, closing the browser whether the
                // steps finish normally or throw.
                using (IWebDriver driver = new EdgeDriver(options))
                {
                    driver.Manage().Window.Size = new Size(800, 600);
                    driver.Manage().Window.Position = new Point(0, 0);

                    // homeページを実行し、起動を待つ
                    string url = ipAddr;
                    // ipAddr serves as a URL prefix. For the comparisons below to match, it must
                    // already include the scheme, host and trailing slash, so that appending
                    // "index.html#home" gives exactly the URL the browser reports.
                    driver.Navigate().GoToUrl(url);
                    System.Threading.Thread.Sleep(100);

                    DateTime timeout = DateTime.Now.AddSeconds(10);
                    // The loop ends on a match or after 10 seconds; either way execution
                    // continues.
                    while (timeout > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "index.html#home")
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                    // 設定画面を表示
                    url = ipAddr + "index.html#setting";
                    driver.Navigate().GoToUrl(url);
                    System.Threading.Thread.Sleep(100);

                    timeout = DateTime.Now.AddSeconds(10);
                    // Opening the settings page is expected to land on the login fragment, which
                    // this loop waits for.
                    while (timeout > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "index.html#login")
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                    // ログインパスワードを入力する
                    try
                    {
                        // If the password field or login button is missing, the exception is
                        // swallowed here and the flow continues.
                        IWebElement elem = driver.FindElement(By.Id("txtPwd"));
                        elem.SendKeys(password);

                        IWebElement elem1 = driver.FindElement(By.Id("btnLogin"));
                        elem1.Click();

                        ret = true;
                    }
                    catch (Exception)
                    {
                        // 処理なし
                    }

                    // 設定画面を表示したことを確認
                    timeout = DateTime.Now.AddSeconds(10);
                    while (timeout > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "index.html#setting")
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                    // 設定保存・消去ページを表示
                    url = ipAddr + "index.html#restore_sbm";
                    driver.Navigate().GoToUrl(url);
                    System.Threading.Thread.Sleep(100);

                    timeout = DateTime.Now.AddSeconds(10);
                    while (timeout > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "index.html#restore_sbm")
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                    // オールリセットを押下する
                    ret = false;
                    // The reset control is located only by its value text. If no input carries
                    // that exact label, ret stays false and both dialog steps are skipped.
                    foreach (IWebElement elem in driver.FindElements(By.TagName("input")))
                    {
                        string value = elem.GetAttribute("value");

                        if (value == "オールリセット")
                        {
                            elem.Click();
                            ret = true;
                            break;
                        }
                    }

                    // はいをクリック
                    if (ret)
                    {
                        // This lookup is outside any inner try, so if yesbtn is absent the outer
                        // catch makes the method return false.
                        IWebElement elem = driver.FindElement(By.Id("yesbtn"));
                        elem.Click();

                        timeout = DateTime.Now.AddSeconds(10);
                        // The OK button may appear only after a delay, so the lookup is retried
                        // every 100 ms. If it never appears within 10 seconds, ret still stays
                        // true.
                        while (timeout > DateTime.Now)
                        {
                            try
                            {
                                IWebElement elem1 = driver.FindElement(By.Id("okbtn"));
                                elem1.Click();
                                break;
                            }
                            catch (Exception)
                            {
                                //処理なし
                            }

                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // homeページに戻ったことを確認
                    if (ret)
                    {
                        // This only waits for the return to home; a timeout here leaves ret
                        // unchanged.
                        timeout = DateTime.Now.AddSeconds(10);
                        while (timeout > DateTime.Now)
                        {
                            url = driver.Url;
                            if (url == ipAddr + "index.html#home")
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception escaping the steps, including a failure to start the driver, makes
                // the method return false.
                ret = false;
            }

            return ret;
        }
    }
}
