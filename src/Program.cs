/*
 * Merges importer XML files from one folder into a single XML file written next to the executable.
 * Main checks the argument count and parses the options into static fields. It then gathers every
 * file path in the input folder and loads each file. A file is kept only when its root element is
 * named by the context value in the given namespace. All kept root elements are written under one
 * wrapping root element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace MergeImporterInfo
{
   class Program
   {
       /// <summary>
       /// These static values are set only by ParseCommandLineOptions, and the instance methods
       /// read them, so parsing has to succeed before any of those methods run.
       /// </summary>
       static XNamespace m_aii;
       List <string> m_ImporterInfoFiles = new List<string>();

       List<ImporterInfo> m_importerInfo = new List<ImporterInfo>();

       static string m_outputFile;
       static string m_inputFilesFolder;
       static string m_appname;

       static void Main(string[] args)
      {
         string[] arguments = Environment.GetCommandLineArgs();
         // GetCommandLineArgs puts the program path first, so this check needs at least seven
         // tokens after it. Which options are present is checked later, during parsing.
         if (arguments.Length < 8)
         {
            String messagestring = String.Format("Pellenix installation was not called with correct set of arguments: {0}Application will close.", Environment.NewLine);
            Console.Write(messagestring);
            return;
         }

         //process command line options
         if (!ParseCommandLineOptions(arguments))
         {
            string txt = string.Format("Arguments are incorrect: {0}Application will close.", Environment.NewLine);
            Console.Write(txt);
            return;
        }

         // The output is written to the executable's folder, not to the input folder.
         string applicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

         Program mi = new Program();
         var result = mi.GetAllImporterInfoFiles(m_inputFilesFolder);
         // When the result is false, an output file with no importer entries is still written.
         if (!result)
         {
            mi.WriteOutputFile(applicationPath);
             return ;
         }

         result = mi.ReadAllImportersInfo();

         result = mi.WriteOutputFile(applicationPath);

         return; 
      }

      static private Boolean ParseCommandLineOptions(string[] arguments)
      {
         Int32 i = 0;

         string ns = null;

         // Option names are matched case-insensitively, and their values are kept as typed. A
         // later copy of an option overwrites an earlier one. Tokens that are not options are
         // skipped by the ++i below. For example, "-path C:\in" assigns "C:\in" and leaves i just
         // past it.
         while (i < arguments.Length)
         {
            switch (arguments[i].ToLower())
            {
            case "-namespace":
               if (++i >= arguments.Length)
                  return false;
               ns = arguments[i++];
               continue;

            case "-outxmlname":
               if (++i >= arguments.Length)
                  return false;
               m_outputFile = arguments[i++];
               continue;

            case "-path":
               if (++i >= arguments.Length)
                  return false;
               m_inputFilesFolder = arguments[i++];
               continue;

            case "-context":
               if (++i >= arguments.Length)
                  return false;
               m_appname = arguments[i++];
               continue;
         }
            ++i;
         }

         // All four options are required, and the input folder must already exist.
         if (ns == null)
            return false;
         if (m_inputFilesFolder == null)
            return false;
         if(!Directory.Exists(m_inputFilesFolder))
            return false;
         if (m_appname == null)
            return false;
         if (m_outputFile == null)
            return false;

         m_aii = ns;

         return true ;
      }

      public Boolean GetAllImporterInfoFiles(string folderName)
      {
         DirectoryInfo folder = new DirectoryInfo(folderName);
         // Every file at the top level is listed, whatever its extension. Files that are not XML
         // fail to load later, which shows an error box.
         var list = folder.EnumerateFiles("*", SearchOption.TopDirectoryOnly);
         foreach (var file in list)
            m_ImporterInfoFiles.Add(Path.Combine(folderName, file.Name));

         return true;
      }

      public Boolean ReadAllImportersInfo()
      {
         foreach (var file in m_ImporterInfoFiles)
            ReadSingleImporterInfo(file);

         return true;
      }


      public Boolean WriteOutputFile(string folderName)
        {
            string fullFileName = Path.Combine(folderName, m_outputFile);
            if (File.Exists(fullFileName))
            {
                try
                {
                    // If the delete fails, the error is shown and the save is still attempted.
                    File.Delete(fullFileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Could not replace {0}\n{1}\nTo avoid this problem you can try to run this update as Administrator.", fullFileName, e.Message), "Merge Importer Info Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

            try
            {
                // For example, a context of "Importer" produces a root element named "Importers"
                // in the given namespace, declared with the prefix "ai".
                String encapNode = m_appname + "s";
                
                // Create the document.
                XDocument doc = new XDocument();

                XElement tempNode = new XElement(m_aii + encapNode, new XAttribute(XNamespace.Xmlns + "ai", m_aii));

                // Elements are appended in the order their files were listed.
                foreach (var importerInfo in m_importerInfo)
                    importerInfo.WriteImporterValue(tempNode, m_aii);

                doc.Add(tempNode);
                doc.Save(fullFileName);

            }
            catch (Exception e)
            {
                 MessageBox.Show(String.Format("Could not save {0}\n{1}\nTo avoid this problem you can try to run this update as Administrator.", fullFileName, e.Message), "Merge Importer Info Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            return true;
      }

      private Boolean ReadSingleImporterInfo(string fullFileName)
         {
            try
            {
               XDocument tempDocument = XDocument.Load(fullFileName);
               // Element on a document returns the root only when its name matches. Files with any
               // other root are skipped silently and return false.
               XElement tempNode = tempDocument.Element(m_aii + m_appname);
               if (tempNode != null)
               {
                  ImporterInfo tempPart = new ImporterInfo(tempNode, m_aii);
                  if (tempPart.IsValid)
                  {
                     m_importerInfo.Add(tempPart);
                     return true;
                  }
               }

            }
            catch (Exception e)
            {
               // In this format string, {1} is the newline, {0} the path and {2} the error text.
               MessageBox.Show(String.Format("Failed to merge file{1}{0}{1}{2}", fullFileName, System.Environment.NewLine, e.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }

         return false;
      }
   }
}
