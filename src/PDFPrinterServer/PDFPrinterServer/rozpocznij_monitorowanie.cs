/*
 * Loads the configuration and watches the configured directory, keeping a plik for each new file
 * whose extension has a plugin. Each created file gets a plik whose Wydrukowano handler removes it
 * from the list and deletes the file. Deleted files are dropped from the list by full path.
 * Watcher callbacks and plik threads share the list, so every change to it takes its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace PDFPrinterServer
{
    class rozpocznij_monitorowanie
    {
        FileSystemWatcher obserwator = new FileSystemWatcher();
        List<plik> kolejka_plikow = new List<plik>();




        public rozpocznij_monitorowanie()
        {
            try
            {
                zmienne.wczytaj_konfiguracje();
                obserwator.Path = zmienne.ObserwowanyKatalog;
                obserwator.Created += new FileSystemEventHandler(obserwator_Created);
                obserwator.Deleted += new FileSystemEventHandler(obserwator_Deleted);
                // All names pass the watcher; filtering by extension happens in the handlers,
                // against rozszerzenia_mini.
                obserwator.Filter = "*.*";
                obserwator.EnableRaisingEvents = true;

                logowanie.loguj("Pomyślnie rozpoczęto monitorowanie katalogu: " + obserwator.Path, EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                // A failure here, including one during configuration loading, is logged as Error
                // and so ends the process.
                logowanie.loguj("Wystąpił błąd: " + e.Message, EventLogEntryType.Error);
            }

        }

        private void obserwator_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (zmienne.rozszerzenia_mini.Contains(e.Name.Split('.')[e.Name.Split('.').Length - 1].ToLowerInvariant()))    //  jeżeli obsługuje
                {
                    plik pliczek = new plik(e.FullPath, new FileInfo(e.FullPath).Length);
                    // Subscribing after the plik thread has started is still in time, because that
                    // thread sleeps five seconds before it can first print.
                    pliczek.Wydrukowano += new plik.WydrukowanoEventHandler(pliczek_Wydrukowano);
                    lock (kolejka_plikow) kolejka_plikow.Add(pliczek);
                    logowanie.loguj("Utworzono plik: " + e.FullPath, EventLogEntryType.Information);
                }
            }
            catch (Exception error)
            {
                logowanie.loguj("Wystąpił błąd podczas dodawania pliku: " + error.Message, EventLogEntryType.Error);
            }
        }

        private void obserwator_Deleted(object sender, FileSystemEventArgs e)
        {
            if (zmienne.rozszerzenia_mini.Contains(e.Name.Split('.')[e.Name.Split('.').Length - 1].ToLowerInvariant()))
            {
                logowanie.loguj("Usunieto plik: " + e.Name, EventLogEntryType.Information);
                // Full paths are compared ignoring case.
                lock (kolejka_plikow) kolejka_plikow.RemoveAll((file) => file.nazwa_pliku.Equals(e.FullPath, StringComparison.OrdinalIgnoreCase));
            }
        }

        

        private void pliczek_Wydrukowano(object sender, EventArgs e) {
            try
            {
                lock (kolejka_plikow) kolejka_plikow.Remove((plik)sender);
                File.Delete(((plik)sender).nazwa_pliku);
            }
            catch (Exception exc)
            {
                // This is logged only as a Warning, so a file that cannot be deleted leaves the
                // server running.
                logowanie.loguj("Nie udało się usunąć pliku: " + ((plik)sender).nazwa_pliku + ". Opis błędu: " + exc.ToString(), EventLogEntryType.Warning);
            }
            
        }







    }


}
