/*
 * Holds the server's shared configuration as static state and loads or saves it as config.xml in
 * the current directory. wczytaj_konfiguracje reads the system default printer, then either parses
 * config.xml or falls back to three built-in plugins, and finally validates the chosen printer.
 * The plugin list and the lowercase type list are kept in step, so an index into one matches the
 * other. UniversalFilePrinter and rozpocznij_monitorowanie read these fields after loading. Zapisz
 * writes the same layout that wczytaj_xml reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace PDFPrinterServer
{
    public static class zmienne
    {
        /// <summary>
        /// These built-in plugins are used only when config.xml is absent, and their order matches
        /// defaultExtensionsMini.
        /// </summary>
        private static extension[] defaultExtensions = {new extension("pdf", "C:\\Program Files\\Foxit PDF Reader\\Foxit Reader.exe", "/p",""),
                    new extension("txt", "write.exe", "/pt",""),
                    new extension("rtf", "write.exe", "/pt","")};
        private static String[] defaultExtensionsMini = {"pdf", "txt", "rtf"};

        public static string ObserwowanyKatalog = "";
        public static string DefaultSystemPrinter = "";
        public static string Printer = "";
        /// <summary>
        /// These are parallel lists: rozszerzenia_mini holds each type, lowercased, at the same
        /// index as its plugin in rozszerzenia, and wczytaj_plugin relies on that.
        /// </summary>
        public static List<extension> rozszerzenia = new List<extension>();
        public static List<string> rozszerzenia_mini = new List<string>();

        /// <summary>
        /// Only ever set to true, by checkPrinter.
        /// </summary>
        private static bool drukarka_ok = false;





        /// <summary>
        /// When config.xml is present, the built-in defaults are not used at all, and the XML
        /// entries are appended to whatever the lists already hold.
        /// </summary>
        public static void wczytaj_konfiguracje()
        {
            //  pobranie nazwy domyślnej drukarki systemowej
            DefaultSystemPrinter = new System.Drawing.Printing.PrintDocument().PrinterSettings.PrinterName;

            //  sprawdzenie, czy istnieje plik konfiguracyjny i jego wczytanie
            if (File.Exists("config.xml"))
            {
                wczytaj_xml("config.xml");
            }
            else
            {
                // Copies are made so later additions to the lists do not alter the default arrays.
                rozszerzenia = new List<extension>(defaultExtensions);
                rozszerzenia_mini = new List<string>(defaultExtensionsMini);
            }

            // Runs last, so that a printer name read from the XML, or left empty on the default
            // path, gets checked. An empty name falls back to the system default.
            checkPrinter();
        }









        private static void wczytaj_xml(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // A load failure is logged as Error, which ends the process, so the later sections
                // never see an unloaded document.
                xmlDoc.Load(filename);
            }
            catch (Exception e)
            {
                logowanie.loguj("Wystąpił błąd podczas wczytywania pliku konfiguracyjnego. Szczegóły: " + e.Message, EventLogEntryType.Error);
            }

            try
            {
                XmlNodeList printers = xmlDoc.GetElementsByTagName("printer");
                if (printers.Count > 0)
                {
                    // Each printer element overwrites Printer, so the last one wins. An element
                    // with child elements supplies its first child named name, compared ignoring
                    // case; an element with only text supplies that text.
                    foreach (XmlNode node in printers)
                    {
                        if (node.SelectSingleNode("*") != null)
                        {
                            foreach (XmlNode el in node.ChildNodes)
                            {
                                if (String.Equals(el.Name, "name", StringComparison.OrdinalIgnoreCase))
                                {
                                    Printer = el.InnerText;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Printer = node.InnerText;
                        }
                    }
                }
                else
                {
                    // Without any printer element, the system default is used, and startup
                    // continues after just a Warning.
                    Printer = DefaultSystemPrinter;
                    logowanie.loguj("W pliku konfiguracyjnym brak informacji o używanej drukarce.", EventLogEntryType.Warning);
                }
            }
            catch (Exception e)
            {
                logowanie.loguj("Wystąpił błąd podczas wczytywania informacji o drukarce z pliku konfiguracyjnego. Szczegóły: " + e.Message, EventLogEntryType.Error);
            }

            try
            {
                XmlNodeList extensions = xmlDoc.GetElementsByTagName("extension");
                foreach (XmlNode node in extensions)
                {
                    if (node.HasChildNodes)
                    {
                        string type = "";
                        string path = "";
                        string before_filename = "";
                        string before_printername = "";

                        // Child element names are compared ignoring case, and unknown children are
                        // skipped.
                        foreach (XmlNode ext in node.ChildNodes)
                        {
                            if (String.Equals(ext.Name, "type", StringComparison.OrdinalIgnoreCase))
                            {
                                type = ext.InnerText;
                            }
                            else if (String.Equals(ext.Name, "path", StringComparison.OrdinalIgnoreCase))
                            {
                                path = ext.InnerText;
                            }
                            else if (String.Equals(ext.Name, "beforeFileName", StringComparison.OrdinalIgnoreCase))
                            {
                                before_filename = ext.InnerText;
                            }
                            else if (String.Equals(ext.Name, "beforePrinterName", StringComparison.OrdinalIgnoreCase))
                            {
                                before_printername = ext.InnerText;
                            }
                        }
                        // Both type and path are required. The throw leaves the loop, so extension
                        // elements after a bad one are not loaded, and the catch below logs only a
                        // Warning.
                        if (type != "" && path != "")
                        {
                            rozszerzenia.Add(new extension(type, path, before_filename, before_printername));
                            // The type keeps its case in rozszerzenia but is lowercased here, to
                            // match the lowercased extensions that callers look up.
                            rozszerzenia_mini.Add(type.ToLowerInvariant());
                            logowanie.loguj("Pomyślnie załadowano plugin dla plików " + type, EventLogEntryType.Information);
                        }
                        else
                        {
                            throw new Exception("Wystąpił błąd podczas wczytywania pluginu dla plików " + type + ". Sprawdź zawartość pliku konfiguracyjnego " + filename);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logowanie.loguj("Wystąpił błąd podczas wczytywania pluginów. Szczegóły: " + e.Message, EventLogEntryType.Warning);
            }

            try
            {
                XmlNodeList directorys = xmlDoc.GetElementsByTagName("directory");
                // Only the first directory element is used. The value is assigned before the
                // existence check, so a missing directory stays in ObserwowanyKatalog while only a
                // Warning is logged.
                ObserwowanyKatalog = directorys[0].InnerText;
                if (!Directory.Exists(ObserwowanyKatalog))
                {
                    throw new DirectoryNotFoundException("Katalog obserwowany, określony w pliku konfiguracyjnym: " + ObserwowanyKatalog + ", nie istnieje.");
                }
            }
            catch (Exception e)
            {
                logowanie.loguj("Wystąpił błąd: " + e.Message, EventLogEntryType.Warning);
            }




        }




        public static bool Zapisz()
        {
            bool zapisano;
            // Nothing is written, and false is returned, unless both a directory and a printer
            // name are set.
            if ((ObserwowanyKatalog.Length > 0) && (Printer.Length > 0))
            {
                try
                {
                    // FileMode.Create replaces any existing config.xml.
                    FileStream strumien = new FileStream("config.xml", FileMode.Create);
                    XmlTextWriter cout = new XmlTextWriter(strumien, System.Text.Encoding.UTF8);
                    cout.Formatting = Formatting.Indented;

                    cout.WriteStartDocument();

                    // Produces config/directory, config/printer/name and, for each plugin, one
                    // config/extension with type, path, beforeFileName and beforePrinterName,
                    // which is the layout wczytaj_xml parses.
                    cout.WriteStartElement("config");
                    cout.WriteStartElement("directory");
                    cout.WriteString(ObserwowanyKatalog);
                    cout.WriteEndElement();

                    cout.WriteStartElement("printer");
                    cout.WriteElementString("name", Printer);
                    cout.WriteEndElement();

                    foreach (extension ext in rozszerzenia)
                    {
                        cout.WriteStartElement("extension");
                        cout.WriteElementString("type", ext.type);
                        cout.WriteElementString("path", ext.path);
                        cout.WriteElementString("beforeFileName", ext.beforeFileName);
                        cout.WriteElementString("beforePrinterName", ext.beforePrinterName);
                        cout.WriteEndElement();
                    }

                    cout.WriteEndElement();

                    cout.WriteEndDocument();
                    cout.Flush();
                    strumien.Close();
                    zapisano = true;
                }
                catch (Exception e)
                {
                    // This is logged as Error, which ends the process through logowanie.
                    logowanie.loguj("Nie udało się utworzyć pliku konfiguracyjnego config.xml. Jest to błąd krytyczny i program został zamknięty. Należy sprawdzić, czy możliwe jest tworzenie plików przez użytkownika w katalogu instalacyjnym programu. Jeśli błąd będzie się powtarzał, skontaktuj się z administratorem systemu, bądź z pomocą techniczną aplikacji. \n\nSzczegóły błędu: " + e.Message, EventLogEntryType.Error);
                    zapisano = false;
                }
            }
            else
            {
                return false;
            }
            return zapisano;
        }




        /// <summary>
        /// checkPrinter() - metoda wykorzystywana do sprawdzenia dostępu do drukarki, określonej w pliku konfiguracyjnym.
        /// </summary>
        private static void checkPrinter()
        {
            // A name equal to the system default is accepted without a lookup. Otherwise the
            // installed printers are searched for an exact, case-sensitive match. For example, a
            // configured "Office" against an installed "office" does not match, so the default
            // printer is used and a Warning is logged.
            if (Printer != DefaultSystemPrinter)
            {
                foreach (String printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (printer == Printer)
                    {
                        drukarka_ok = true;
                        break;
                    }
                }
                if (!drukarka_ok)
                {
                    logowanie.loguj("Błędna nazwa drukarki używanej do druku w pliku konfiguracyjnym. Użyto drukarki domyślnej.", EventLogEntryType.Warning);
                    Printer = DefaultSystemPrinter;
                }
            }
            else
            {
                drukarka_ok = true;
            }
        }


    }


}
