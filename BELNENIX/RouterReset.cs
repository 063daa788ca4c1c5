/*
 * Reboots a router through its web admin pages by driving an Edge browser with Selenium. It opens
 * the given address, fills the login form, goes to the reboot page, clicks the reboot button and
 * then the confirm popup. Each page change is awaited by polling driver.Url every 100 ms for up to
 * 10 seconds. A timeout is not treated as an error, so the next element lookup fails instead.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Edge;

namespace BELNENIX
{
    public static class RouterReset
    {
        public static bool Execute(string ipAddr, string id, string password)
        {
            bool result = false;

            try
            {
                EdgeOptions edgeOptions = new EdgeOptions();
                // Removes the enable-logging switch from the browser's launch arguments.
                edgeOptions.AddExcludedArgument("enable-logging");

                // The using block disposes the driver, closing the browser, whether the steps
                // succeed or throw.
                using (IWebDriver driver = new EdgeDriver(edgeOptions))
                {
                    driver.Manage().Window.Size = new System.Drawing.Size(800, 600);
                    driver.Manage().Window.Position = new System.Drawing.Point(0, 0);

                    string url = ipAddr;
                    driver.Navigate().GoToUrl(url);
                    System.Threading.Thread.Sleep(100);

                    DateTime endTime;
                    endTime = DateTime.Now.AddSeconds(10);
                    while (endTime > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "html/login.htm") { break; };
                        System.Threading.Thread.Sleep(100);
                    }

                    IWebElement userID = driver.FindElement(By.Id("user_type"));
                    userID.SendKeys(id);
                    IWebElement passWord = driver.FindElement(By.Id("input_password"));
                    passWord.SendKeys(password);
                    IWebElement login = driver.FindElement(By.Id("login"));
                    login.Click();

                    endTime = DateTime.Now.AddSeconds(10);
                    while (endTime > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "html/status.htm") { break; };
                        System.Threading.Thread.Sleep(100);
                    }

                    url = ipAddr + "html/reboot.htm";
                    driver.Navigate().GoToUrl(url);
                    System.Threading.Thread.Sleep(100);

                    endTime = DateTime.Now.AddSeconds(10);
                    while (endTime > DateTime.Now)
                    {
                        url = driver.Url;
                        if (url == ipAddr + "html/reboot.htm") { break; };
                        System.Threading.Thread.Sleep(100);
                    }


                    IWebElement reset = driver.FindElement(By.Id("button_reboot"));
                    reset.Click();
                    // 20 sleeps of 100 ms give the confirm popup about 2 seconds to appear before
                    // it is looked up.
                    for (int index = 0; index < 20; index++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    IWebElement allright = driver.FindElement(By.Id("pop_confirm"));
                    allright.Click();
                    // Set before the final wait, so reaching the login page within 65 seconds only
                    // delays the return and never changes the result.
                    result = true;

                    if (result)
                    {
                        endTime = DateTime.Now.AddSeconds(65);
                        while (endTime > DateTime.Now)
                        {
                            url = driver.Url;
                            if (url == ipAddr + "html/login.htm") { break; };
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a failed driver start or a missing element, becomes false
                // instead of propagating.
                result = false;
            }

            return result;
        }

    }
}
