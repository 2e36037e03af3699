/*
 * Starts the print server. Main logs startup, builds a rozpocznij_monitorowanie that loads the
 * configuration and starts watching, then blocks on console input. ServerStart does the same but
 * spins until monitoring turns false. blad_krytyczny ends the process, and logowanie calls it
 * whenever it records an Error entry.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace PDFPrinterServer
{
    public class Program
    {
        public static bool monitoring = true;

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        static void Main(string[] args)
        {
            logowanie.loguj("Uruchomienie serwera drukowania plików PDF", EventLogEntryType.Information);
            new rozpocznij_monitorowanie();
            Console.ReadLine();
        }

        public static void blad_krytyczny()
        {
            logowanie.loguj("Wystąpił błąd krytyczny, nastąpi niezwłoczne zamknięcie aplikacji.", EventLogEntryType.Information);
            Environment.Exit(1651);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void ServerStart()
        {
            logowanie.loguj("Uruchomienie serwera drukowania plików PDF", EventLogEntryType.Information);
            new rozpocznij_monitorowanie();
            do { } while (monitoring);
        }
    }
}
