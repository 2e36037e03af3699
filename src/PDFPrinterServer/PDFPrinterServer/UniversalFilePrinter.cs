/*
 * Prints one file by launching the external program configured for the file's extension, passing
 * the file name and a printer name on its command line. Print picks the plugin through
 * wczytaj_plugin, builds the arguments, starts the process and waits for it to exit. Any exception
 * is logged as Error, and that ends the whole process through logowanie.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace PDFPrinterServer
{
    class UniversalFilePrinter
    {
        /// <summary>
        /// These values are copied from zmienne when the object is constructed, so the
        /// configuration must already be loaded.
        /// </summary>
        public string DefaultPrinterName = zmienne.DefaultSystemPrinter;
        public string WorkingDirectory = "";
        public string Printer = zmienne.Printer;
        public string FileName = "";

        extension plugin;

        

        public UniversalFilePrinter()
        {

        }


        public UniversalFilePrinter(string FileName)
        {
            this.FileName = FileName;
        }

        public UniversalFilePrinter(string fileName, string printer)
        {
            this.FileName = fileName;
            this.Printer = printer;
        }







        public void Print()
        {
            try
            {
                string argumenty;
                // A name without a dot yields itself as the last segment, so the whole name is
                // looked up as the extension.
                string[] ext = FileName.Split('.');
                wczytaj_plugin(ext[ext.Length - 1].ToLowerInvariant());




                // A non-empty Printer takes precedence over DefaultPrinterName. With prefixes "/p"
                // and "" and printer P1, the arguments for C:\in\a.pdf become /p "C:\in\a.pdf"
                // "P1", with two spaces because the second prefix is empty.
                if (Printer != "")
                {
                    argumenty = plugin.beforeFileName + " \"" + FileName + "\" " + plugin.beforePrinterName + " \"" + Printer + "\"";
                }
                else
                {
                    if (DefaultPrinterName != "")
                    {
                        argumenty = plugin.beforeFileName + " \"" + FileName + "\" " + plugin.beforePrinterName + " \"" + DefaultPrinterName + "\"";
                    }
                    else
                    {
                        throw new Exception("Nie określono drukarki. Sprawdź ustawienia serwera.");
                    }
                }

                Process proc = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = plugin.path;
                info.Arguments = argumenty;





                proc.StartInfo = info;
                proc.Start();

                // This blocks the calling thread until the external program exits, so the success
                // entry is written only afterward.
                proc.WaitForExit();

                logowanie.loguj("Wysłano do drukarki plik: " + FileName, EventLogEntryType.Information);




            }
            catch (Exception e)
            {
                logowanie.loguj("Wystąpił błąd: " + e.Message, EventLogEntryType.Error);
         
            }
        }








        /// <summary>
        /// Indexes rozszerzenia_mini and rozszerzenia in parallel, so both lists must hold matching
        /// entries in the same order. An unknown extension is logged as Error before the throw, and
        /// that logging already ends the process.
        /// </summary>
        private void wczytaj_plugin(string fileExt)
        {
            int indeks = zmienne.rozszerzenia_mini.IndexOf(fileExt);
            if (indeks == -1)
            {
                logowanie.loguj("Brak pluginu odpowiedzialnego za obsługę pliku o rozszerzeniu " + fileExt + ". Nie wydrukowano pliku.", EventLogEntryType.Error);
                throw new Exception("Brak pluginu");
            }
            else
            {
                try {
                    plugin = zmienne.rozszerzenia[indeks];
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }









    }
}
