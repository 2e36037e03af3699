/*
 * Tracks one watched file on its own thread and prints it once its size stops changing. The thread
 * samples the file's length every five seconds. When two consecutive samples match, it prints
 * through UniversalFilePrinter, raises Wydrukowano and aborts itself.
 */
using System;
using System.IO;
using System.Threading;

namespace PDFPrinterServer
{
    public class plik
    {
        private ThreadStart poczatek;
        private Thread sprawdzanie;
        private UniversalFilePrinter drukator;

        public string nazwa_pliku;
        private long rozmiar;
        /// <summary>
        /// Starting at -1 means the first sample can never match, so at least one five-second wait
        /// passes before printing. For example, sizes of 100, 300 and 300 lead to printing on the
        /// third sample.
        /// </summary>
        private long stary_rozmiar = -1;
        private bool wydrukowany;

        public event WydrukowanoEventHandler Wydrukowano;



        public plik(string nazwa_pliku, long FileSize)
        {
            this.nazwa_pliku = nazwa_pliku;
            rozmiar = FileSize;
            poczatek = this.sprawdz_rozmiar;
            sprawdzanie = new Thread(poczatek);
            sprawdzanie.Name = "Sprawdzanie pliku: " + nazwa_pliku;
            sprawdzanie.Start();
        }

        private void sprawdz_rozmiar()
        {
            // If the file disappears before its size settles, the loop ends without printing.
            while (File.Exists(nazwa_pliku))
            {
                long nowy_rozmiar = new FileInfo(nazwa_pliku).Length;
                if ((nowy_rozmiar == stary_rozmiar) && (wydrukowany != true))
                {
                    drukuj();
                    sprawdzanie.Abort();
                }
                else
                {
                    stary_rozmiar = nowy_rozmiar;
                }

                Thread.Sleep(5000);
            }
        }

        private void drukuj()
        {
            drukator = new UniversalFilePrinter();
            drukator.Printer = zmienne.Printer;
            drukator.FileName = nazwa_pliku;
            drukator.Print();
            Wydrukowano(this, null);
            wydrukowany = true;
        }




        public delegate void WydrukowanoEventHandler(object sender, EventArgs e);



    }


}
