namespace Net.Core.SystemEx
{
    public class CommandPromptHandler
    {
        /// <summary>
        /// 執行cmd
        /// </summary>
        /// <param name="cmd">cmd字串</param>
        /// <returns>cmd執行結果</returns>
        public static string Execute(string cmd)
        {
            // Only standard output is returned; standard error is read and dropped.
            using (System.Diagnostics.Process pro = new System.Diagnostics.Process())
            {
                pro.StartInfo.FileName = @"cmd.exe";
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.RedirectStandardInput = true;
                pro.StartInfo.RedirectStandardOutput = true;
                pro.StartInfo.RedirectStandardError = true;
                pro.StartInfo.CreateNoWindow = true;
                pro.Start();
                // Standard error is read in the background, so a command that writes much of it
                // never blocks on a full pipe while standard output is read to its end.
                pro.BeginErrorReadLine();
                pro.StandardInput.WriteLine(cmd);
                // Without exit the shell waits for more input and ReadToEnd never returns.
                pro.StandardInput.WriteLine("exit");
                string cmdResult = pro.StandardOutput.ReadToEnd();
                pro.WaitForExit();
                pro.Close();
                return cmdResult;
            }
        }
    }
}
