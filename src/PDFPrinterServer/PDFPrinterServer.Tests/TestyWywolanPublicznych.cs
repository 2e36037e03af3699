/*
 * Tests the configuration calls on zmienne and the ServerStart entry of Program inside the test
 * process. Katalog must run first. It uses Serwer only for a temporary directory, replaces or
 * removes config.xml and makes that directory the current directory of the process. It also resets
 * the static plugin lists that zmienne keeps between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PDFPrinterServer.Tests
{
    /// <summary>Wywołania publiczne dla innych programów, w procesie testów, każde w swoim katalogu roboczym.</summary>
    public class TestyWywolanPublicznych
    {
        private static Serwer Katalog(bool zKonfiguracja)
        {
            Serwer serwer = new Serwer();
            File.Delete(Path.Combine(serwer.Katalog, "config.xml"));
            if (zKonfiguracja)
            {
                // Uses the absolute watched path and an upper-case TXT plugin name.
                File.WriteAllText(Path.Combine(serwer.Katalog, "config.xml"), Serwer.Konfiguracja(serwer.Obserwowany, "PDF", Serwer.Plugin("TXT")));
            }
            Environment.CurrentDirectory = serwer.Katalog;
            // zmienne keeps its state in static fields, so plugins from an earlier test would
            // otherwise remain.
            zmienne.rozszerzenia = new List<extension>();
            zmienne.rozszerzenia_mini = new List<string>();
            return serwer;
        }

        [Fact]
        public void Zapisz_tworzy_config_xml_ktory_serwer_wczytuje()
        {
            using (Serwer serwer = Katalog(false))
            {
                zmienne.ObserwowanyKatalog = serwer.Obserwowany;
                zmienne.Printer = "";
                // With an empty printer, Zapisz reports failure and writes no file.
                Assert.False(zmienne.Zapisz());
                Assert.False(File.Exists("config.xml"));

                zmienne.Printer = "PDF";
                zmienne.rozszerzenia.Add(new extension("txt", "/usr/bin/lp", "", "-d"));
                Assert.True(zmienne.Zapisz());
                // Clearing the fields first makes the assertions below check values that were read
                // back from the file.
                zmienne.ObserwowanyKatalog = zmienne.Printer = "";
                zmienne.rozszerzenia = new List<extension>();
                zmienne.wczytaj_konfiguracje();
                Assert.Equal(serwer.Obserwowany, zmienne.ObserwowanyKatalog);
                Assert.Equal("PDF", zmienne.Printer);
                Assert.Equal(new[] { "txt" }, zmienne.rozszerzenia_mini);
                Assert.Equal("/usr/bin/lp -d", zmienne.rozszerzenia[0].path + " " + zmienne.rozszerzenia[0].beforePrinterName);
            }
        }

        [Fact]
        public void Bez_config_xml_zostaja_wbudowane_pluginy()
        {
            using (Katalog(false))
            {
                zmienne.wczytaj_konfiguracje();
                // With no config.xml in the current directory, the built-in list pdf, txt, rtf
                // remains, in that order.
                Assert.Equal(new[] { "pdf", "txt", "rtf" }, zmienne.rozszerzenia_mini);
            }
        }

        [Fact]
        public void ServerStart_drukuje_do_konca_monitorowania()
        {
            using (Serwer serwer = Katalog(true))
            {
                // The in-process event log goes to this test's log directory; the finally block
                // clears the variable for later tests.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(serwer.Katalog, "log"));
                try
                {
                    // ServerStart keeps monitoring while this flag is true, so it runs on its own
                    // thread.
                    Program.monitoring = true;
                    Thread watek = new Thread(Program.ServerStart);
                    watek.Start();
                    Assert.True(Serwer.Czekaj(() => serwer.Dziennik().Contains("Pomyślnie rozpoczęto monitorowanie")));
                    string txt = serwer.Plik("a.txt");
                    Assert.True(Serwer.Czekaj(() => !File.Exists(txt)));
                    Assert.Equal(1, serwer.NoweZadania());
                    // The printer name PDF from the config is accepted, so no fallback to the
                    // default printer is logged.
                    Assert.DoesNotContain("Błędna nazwa drukarki", serwer.Dziennik());
                    Assert.True(watek.IsAlive);
                    // Clearing the flag must end ServerStart within five seconds.
                    Program.monitoring = false;
                    Assert.True(watek.Join(5000));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                }
            }
        }
    }
}
