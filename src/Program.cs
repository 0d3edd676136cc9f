/*
 * Merges the PDF files listed in an XML file into a single PDF, driven by three command-line
 * arguments: the XML path, an output folder and an output name. Main checks the argument count and
 * paths, shows any problem in a message box and returns. It then reads each child of the XML root
 * element as a PDF path, copies every page of each file in list order into a new document, and
 * saves the result in the folder. Any exception raised while loading, merging or saving is shown
 * in a message box.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PDFMerger
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            string title = "PDFMerger v1.0";

            string archivePDF = string.Empty;

            // Check input conditions
            if (args.Length == 0)
            {
                // Display errors if arguments are missing

                MessageBox.Show(new ArgumentException("No arguments have been provided, please provide:\n2 arguments\n1: path to an xml file containing a list of PDF's to merge \n2: an ouput path location\nExample call:\n./PDFMerger \"path/to/PDFList.xml\" \"path\\for\\output\\result\" \"outputName\"").Message, title);
                return;
            }
            else if (args.Length == 1)
            {
                MessageBox.Show(new ArgumentException(string.Format("First argument provided {0}\nMissing second argument: output file location", args[0])).Message, title);
                return;
            }
            else if (args.Length == 2)
            {
                MessageBox.Show(new ArgumentException(string.Format("First and second argument provided {0}, {1}\nMissing third argument: name of output file", args[0], args[1])).Message, title);
                return;
            }
            else if (args.Length == 3)
            {
                // No incorrect inputs, proceed to input validation

                // check first path is valid & exists
                if (!File.Exists(args[0]))
                {
                    MessageBox.Show(new ArgumentException(string.Format("First argument provided {0}: path to xml is not valid\n", args[0])).Message, title);
                    return;
                }
                else if (!Directory.Exists(args[1]))
                {
                    MessageBox.Show(new ArgumentException(string.Format("Second argument provided {0}: output path is not valid\n", args[1])).Message, title);
                    return;
                }
            }


            try
            {
                // For example, folder C:\out and name merged give C:\out\merged.pdf.
                archivePDF = Path.Combine(args[1], args[2] + ".pdf");

                // Load input xml
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver keeps XmlDocument from fetching DTDs or external entities
                // that the input file references.
                doc.XmlResolver = null;
                doc.Load(args[0]);

                // Load paths to pdf files
                List<string> pdfPaths = new List<string>();
                // If there is no top-level root element this returns null, and the loop throws,
                // which ends in the message box below.
                XmlNode root = doc.SelectSingleNode("root");
                foreach (XmlNode pdf in root.ChildNodes)
                {
                    pdfPaths.Add(pdf.InnerText);
                }



                PdfDocument outputDoc = new PdfDocument();

                // iterate through the input pdf files
                foreach (string pdfPath in pdfPaths)
                {
                    // Import mode is what lets these pages be added to a different document.
                    PdfDocument inputDoc = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import);

                    int count = inputDoc.PageCount; // Get number of pages in each pdf and add to output document
                    for (int i = 0; i < count; i++)
                    {
                        PdfPage page = inputDoc.Pages[i];
                        outputDoc.AddPage(page);
                    }
                }
                
                // Saving is the last step, so a failure on any earlier input writes no output
                // file.
                outputDoc.Save(archivePDF);
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, title);
            }
        }
    }
}
