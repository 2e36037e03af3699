/*
 * Drives the PDFPrinterServer executable under mono for the tests. Each instance gets a fresh
 * temporary working directory holding config.xml and a watched subdirectory, and the server's Mono
 * event log is redirected into a log subdirectory there. Uruchom starts the process and waits for
 * the monitoring message, Plik drops files into the watched directory and Dziennik reads the log
 * back. Zatrzymaj or Dispose ends the process. Printed jobs are counted by asking CUPS through
 * lpstat about the PDF queue, against the highest job number seen when the instance was created;
 * the assembly runs its tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFPrinterServer.Tests
{
    /// <summary>
    /// Serwer uruchomiony tak, jak robią to jego użytkownicy: mono PDFPrinterServer.exe w nowym katalogu roboczym,
    /// z własnym config.xml, katalogiem obserwowanym "watched" i dziennikiem zdarzeń Mono w katalogu "log".
    /// </summary>
    public class Serwer : IDisposable
    {
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFPrinterServer.exe");

        /// <summary>
        /// Each instance gets a unique directory, because the GUID is written as 32 hex digits with
        /// no dashes.
        /// </summary>
        public string Katalog = Path.Combine(Path.GetTempPath(), "pdfserwer-" + Guid.NewGuid().ToString("N"));
        public string Obserwowany;
        public Process Proces;
        /// <summary>
        /// This baseline is taken by a field initializer, so lpstat runs before the constructor
        /// body; an empty queue gives 0 through DefaultIfEmpty.
        /// </summary>
        private int ostatnieZadanie = Zadania().DefaultIfEmpty(0).Max();

        public Serwer(string konfiguracja = null)
        {
            Obserwowany = Path.Combine(Katalog, "watched");
            Directory.CreateDirectory(Obserwowany);
            if (konfiguracja == null)
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "config.xml"), Path.Combine(Katalog, "config.xml"));
            }
            else
            {
                File.WriteAllText(Path.Combine(Katalog, "config.xml"), konfiguracja);
            }
        }

        /// <summary>config.xml; drukarka to treść elementu printer.</summary>
        public static string Konfiguracja(string katalog, string drukarka, params string[] wtyczki)
        {
            // Values are concatenated without escaping, so drukarka may carry its own markup, such
            // as a comment or a name element.
            return "<config><directory>" + katalog + "</directory><printer>" + drukarka + "</printer>" + string.Concat(wtyczki) + "</config>";
        }

        public static string Plugin(string typ, string sciezka = "/usr/bin/lp")
        {
            return "<extension><type>" + typ + "</type><path>" + sciezka + "</path><beforeFileName></beforeFileName><beforePrinterName>-d</beforePrinterName></extension>";
        }

        public void Uruchom()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe + "\"");
            info.WorkingDirectory = Katalog;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            // Mono's EventLog then writes its entries as files under Katalog/log, which is where
            // Dziennik reads them.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Katalog, "log");
            Proces = Process.Start(info);
            // Returns either way after at most 30 seconds; the HasExited branch lets a server that
            // stops on a bad config return at once.
            Czekaj(() => Dziennik().Contains("Pomyślnie rozpoczęto monitorowanie") || Proces.HasExited);
        }

        public void Zatrzymaj()
        {
            // The server is expected to end on a line of standard input, within 10 seconds and
            // with exit code 0.
            Proces.StandardInput.WriteLine();
            Assert.True(Proces.WaitForExit(10000));
            Assert.Equal(0, Proces.ExitCode);
        }

        public string Plik(string nazwa)
        {
            string sciezka = Path.Combine(Obserwowany, nazwa);
            File.WriteAllText(sciezka, "tekst\n");
            return sciezka;
        }

        /// <summary>Treść wszystkich wpisów dziennika zdarzeń serwera.</summary>
        public string Dziennik()
        {
            string log = Path.Combine(Katalog, "log");
            // Gives an empty string until the server writes its first entry; all *.log files at
            // any depth are joined in directory listing order.
            return Directory.Exists(log) ? string.Concat(Directory.GetFiles(log, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";
        }

        public static bool Czekaj(Func<bool> warunek, int sekundy = 30)
        {
            Stopwatch zegar = Stopwatch.StartNew();
            while (!warunek())
            {
                // The deadline is checked only after a failed condition, so a condition that is
                // true at the deadline still succeeds; 30 seconds with 200 ms sleeps allows about
                // 150 polls.
                if (zegar.Elapsed.TotalSeconds > sekundy)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Numery zadań z treścią, które przyjęła kolejka CUPS "PDF".</summary>
        private static int[] Zadania()
        {
            ProcessStartInfo info = new ProcessStartInfo("lpstat", "-W all -o PDF");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process lpstat = Process.Start(info))
            {
                string wynik = lpstat.StandardOutput.ReadToEnd();
                lpstat.WaitForExit();
                // Keeps lines whose first column is PDF-<number> and whose third column is not 0.
                // For example, "PDF-42 user 1024 ..." gives 42, while a zero-size job is dropped.
                return wynik.Split('\n').Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(z => z.Length > 2 && z[0].StartsWith("PDF-") && z[2] != "0").Select(z => int.Parse(z[0].Substring(4))).ToArray();
            }
        }

        /// <summary>Ile zadań z treścią przyjęła kolejka od utworzenia tego serwera.</summary>
        public int NoweZadania()
        {
            // Counts only job numbers above the baseline, so jobs already queued before this
            // instance are ignored.
            return Zadania().Count(z => z > ostatnieZadanie);
        }

        public void Dispose()
        {
            // Kills a server that is still running, for instance after a failed assertion, so the
            // directory can be removed; the recursive delete removes the config, the files and the
            // log.
            if (Proces != null && !Proces.HasExited)
            {
                Proces.Kill();
                Proces.WaitForExit();
            }
            Directory.Delete(Katalog, true);
        }
    }
}
