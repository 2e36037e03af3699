/*
 * Writes an entry to the Windows event log under one fixed source, creating that source on first
 * use. An Error entry also terminates the process through Program.blad_krytyczny.
 */
using System.Diagnostics;

namespace PDFPrinterServer
{
    public static class logowanie
    {

        public static void loguj(string tresc_zdarzenia, EventLogEntryType typ)
        {
            string zrodlo = "PDF Printing Server";
            string nazwaLoga = "PDF Printing Server";

            if (!EventLog.SourceExists(zrodlo))
            {
                EventLog.CreateEventSource(zrodlo, nazwaLoga);
            }
            EventLog.WriteEntry(zrodlo, tresc_zdarzenia, typ);
            if (typ == EventLogEntryType.Error)
            {
                Program.blad_krytyczny();
            }
        }
    }
}
