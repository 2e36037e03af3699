/*
 * End-to-end tests run the server as a separate mono process in its own directory and drop files
 * into the watched directory. They then poll until printed files disappear, count new jobs in the
 * CUPS PDF queue and search the event log text. A test ends with Zatrzymaj when the server should
 * still be running, and Dispose cleans up in every case.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PDFPrinterServer.Tests
{
    public class TestySerwera
    {
        [Fact]
        public void Drukuje_i_usuwa_pliki_z_pluginem_a_inne_zostawia()
        {
            using (Serwer serwer = new Serwer())
            {
                serwer.Uruchom();
                string txt = serwer.Plik("a.txt"), pdf = serwer.Plik("b.pdf"), duzy = serwer.Plik("d.PDF"), doc = serwer.Plik("c.doc");
                // With the default config, files are deleted after printing; d.PDF shows that the
                // extension match ignores case, while c.doc has no plugin and stays.
                Assert.True(Serwer.Czekaj(() => !File.Exists(txt) && !File.Exists(pdf) && !File.Exists(duzy)));
                // Exactly three jobs with content are expected, one per printed file.
                Assert.Equal(3, serwer.NoweZadania());
                Assert.True(File.Exists(doc));
                string dziennik = serwer.Dziennik();
                Assert.Contains("Uruchomienie serwera drukowania plików PDF", dziennik);
                Assert.Contains("Wysłano do drukarki plik: watched/a.txt", dziennik);
                Assert.Contains("Wysłano do drukarki plik: watched/b.pdf", dziennik);
                serwer.Zatrzymaj();
            }
        }

        [Fact]
        public void Plik_usuniety_przed_wydrukiem_wychodzi_z_kolejki()
        {
            using (Serwer serwer = new Serwer())
            {
                serwer.Uruchom();
                string x = serwer.Plik("x.txt");
                // Waiting for the creation entry makes sure the server saw x.txt before the file
                // is deleted.
                Assert.True(Serwer.Czekaj(() => serwer.Dziennik().Contains("Utworzono plik: watched/x.txt")));
                File.Delete(x);
                Assert.True(Serwer.Czekaj(() => serwer.Dziennik().Contains("Usunieto plik: x.txt")));
                string y = serwer.Plik("y.txt");
                // Printing y.txt afterwards shows that the server keeps working after a file
                // vanishes from under it.
                Assert.True(Serwer.Czekaj(() => !File.Exists(y)));
                // A count of one means x.txt was never printed.
                Assert.Equal(1, serwer.NoweZadania());
                Assert.False(serwer.Proces.HasExited);
                serwer.Zatrzymaj();
            }
        }

        [Fact]
        public void Plik_pusty_przy_pierwszym_sprawdzeniu_czeka_na_tresc()
        {
            using (Serwer serwer = new Serwer())
            {
                serwer.Uruchom();
                string sciezka = Path.Combine(serwer.Obserwowany, "s.txt");
                // The writer keeps s.txt open and empty while the server first checks it; content
                // arrives a second later, and the file closes at the end of the block.
                using (StreamWriter pisarz = new StreamWriter(sciezka))
                {
                    Assert.True(Serwer.Czekaj(() => serwer.Dziennik().Contains("Utworzono plik: watched/s.txt")));
                    Thread.Sleep(1000);
                    pisarz.WriteLine("tekst");
                }
                Assert.True(Serwer.Czekaj(() => !File.Exists(sciezka)));
                // One counted job shows that the file was printed after its content arrived.
                Assert.Equal(1, serwer.NoweZadania());
                serwer.Zatrzymaj();
            }
        }

        [Fact]
        public void Nieznana_drukarka_ustepuje_domyslnej_a_plugin_bez_sciezki_konczy_wczytywanie()
        {
            // The printer element holds a comment and an unknown name, and the pdf plugin, placed
            // between txt and rtf, has an empty path.
            using (Serwer serwer = new Serwer(Serwer.Konfiguracja("watched", "<!-- drukarka --><name>Nieznana</name>", Serwer.Plugin("txt"), Serwer.Plugin("pdf", ""), Serwer.Plugin("rtf"))))
            {
                serwer.Uruchom();
                string txt = serwer.Plik("a.txt"), rtf = serwer.Plik("b.rtf");
                Assert.True(Serwer.Czekaj(() => !File.Exists(txt)));
                Assert.Equal(1, serwer.NoweZadania());
                // b.rtf stays and the log never mentions rtf, so plugin loading stops at the
                // failing pdf entry and the rtf entry after it is never read.
                Assert.True(File.Exists(rtf));
                string dziennik = serwer.Dziennik();
                Assert.Contains("Błędna nazwa drukarki używanej do druku w pliku konfiguracyjnym. Użyto drukarki domyślnej.", dziennik);
                Assert.Contains("Wystąpił błąd podczas wczytywania pluginu dla plików pdf", dziennik);
                Assert.DoesNotContain("plików rtf", dziennik);
                serwer.Zatrzymaj();
            }
        }

        [Fact]
        public void Brak_katalogu_obserwowanego_konczy_serwer_bledem_krytycznym()
        {
            using (Serwer serwer = new Serwer(Serwer.Konfiguracja("brak", "<name>PDF</name>", Serwer.Plugin("txt"))))
            {
                serwer.Uruchom();
                // Uruchom returns early here through its HasExited check, because the relative
                // directory brak does not exist in the working directory.
                Assert.True(serwer.Proces.WaitForExit(10000));
                // A Unix exit status keeps only its low eight bits, so the expected code is taken
                // modulo 256.
                Assert.Equal(1651 % 256, serwer.Proces.ExitCode);
                string dziennik = serwer.Dziennik();
                Assert.Contains("Katalog obserwowany, określony w pliku konfiguracyjnym: brak, nie istnieje.", dziennik);
                Assert.Contains("Wystąpił błąd krytyczny, nastąpi niezwłoczne zamknięcie aplikacji.", dziennik);
            }
        }
    }
}
