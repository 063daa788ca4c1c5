/*
 * Resets a router of the chosen model: the first argument picks a reset routine from the table,
 * which receives the address, ID and password and returns success, mapped to the exit code.
 */
using System;
using System.Collections.Generic;

namespace RouterResetProgram
{
    public static class Program
    {
        // 機種名（各クラスの名前空間）とそのリセット処理
        private static readonly Dictionary<string, Func<string, string, string, bool>> models = new Dictionary<string, Func<string, string, string, bool>>
        {
            { "BELNENIX", BELNENIX.RouterReset.Execute },
            { "SB_HW", SB_HW.RouterReset.Execute },
            { "SELNONO", SELNONO.RouterReset.Execute },
            { "501HW", _501HW.RouterReset.Execute },
            { "W04", W04.RouterReset.Execute },
        };

        // 使い方：RouterReset.exe 機種 アドレス(末尾は/) ID パスワード
        // 戻り値：0：成功、1：失敗、2：引数の誤り
        [STAThread]
        public static int Main(string[] args)
        {
            // A wrong argument count or an unknown model exits with code 2 before logging is set
            // up; the key lookup is case-sensitive, so "w04" is rejected.
            if (args.Length != 4 || !models.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: RouterReset.exe {0} http://ADDRESS/ ID PASSWORD", string.Join("|", models.Keys));
                return 2;
            }
            log4net.Config.BasicConfigurator.Configure();

            bool result = models[args[0]](args[1], args[2], args[3]);
            Console.WriteLine(result ? "reset: success" : "reset: failure");
            return result ? 0 : 1;
        }
    }
}
