/*
 * Prints PDF files and writes downloaded content to disk, reporting problems only through message
 * boxes or a text window. print loads a PDF with Spire.Pdf and sends it to the printer, and falls
 * back to opening the file in its associated application. DownloadForWebClient fetches either a
 * full URL or a path appended to the server.url value, and retries with a manual stream read when
 * DownloadFile fails. DownloadForMemoryStream decodes Base64 text and writes the bytes to a path,
 * creating the folder first. The methods share no state, so they can be called in any order.
 */
using Spire.Pdf;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Controls;
using System.Net;
using Core.Proxy;
namespace Primary.Utils
{
    public class PrintTheDownloadUtils
    {
        public static void print(string filePath)
        {
            // A missing path returns early with a localized alert, so no PdfDocument is created
            // for it.
            if (!File.Exists(filePath))
            {
                MessageBox.Show(Language.Get("Lang.Alert.NotExist", "Lang.File"));
                return;
            }
           
            PdfDocument doc = new PdfDocument();
            try
            {
                doc.LoadFromFile(filePath);
                System.Drawing.Printing.PrintDocument printDocument = doc.PrintDocument;
                // StandardPrintController prints without the progress dialog that the default
                // controller shows.
                printDocument.PrintController = new System.Drawing.Printing.StandardPrintController();
                printDocument.Print();
                doc.Close();
            }
            catch (Exception)
            {
                // Any failure while loading or printing hands the path to the shell, which opens
                // it with the application registered for its type.
                System.Diagnostics.Process.Start(filePath);
                doc.Close();
            }
            
        }

        public static void DownloadForWebClient(string data, string filePath, bool isFullUrl)
        {
            WebClient webClient = new WebClient();
            // Only the full URL branch catches errors; in the server.url branch, exceptions from
            // DownloadFile reach the caller.
            if (isFullUrl)
            {
                try
                {
                    webClient.DownloadFile(data, filePath);
                }
                catch
                {
                    try
                    {
                        Stream stream = webClient.OpenRead(data);
                        StreamReader reader = new StreamReader(stream);
                        // The buffer starts at 1,000,000 bytes and doubles when full. A
                        // 1,500,000-byte response fills it once, grows it to 2,000,000, reads the
                        // last 500,000, then stops when Read returns 0, leaving bytesRead at
                        // 1,500,000.
                        byte[] bytes = new byte[1000000];
                        int bytesToRead = bytes.Length;
                        int bytesRead = 0;
                        while (bytesToRead > 0)
                        {
                            // Read may return fewer bytes than requested, so the loop runs until
                            // the stream ends, growing the buffer whenever it is full.
                            int n = stream.Read(bytes, bytesRead, bytesToRead);
                            if (n == 0)
                            {
                                break;
                            }

                            bytesRead += n;
                            bytesToRead -= n;
                            if (bytesToRead == 0)
                            {
                                Array.Resize(ref bytes, bytes.Length * 2);
                                bytesToRead = bytes.Length - bytesRead;
                            }
                        }
                        reader.Dispose();
                        stream.Dispose();
                        if (!File.Exists(filePath))
                        {
                            File.Create(filePath).Close();
                        }
                        FileStream fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
                        // Only the first bytesRead bytes are written, so the unused tail of the
                        // enlarged buffer never reaches the file.
                        fileStream.Write(bytes, 0, bytesRead);
                        fileStream.Flush();
                        fileStream.Close();
                    }
                    catch (Exception e)
                    {
                        // Shows the flag, URL, path and error text together once both download
                        // attempts have failed.
                        TextWindow textWindow = new TextWindow();
                        textWindow.Text = isFullUrl.ToString() + "\r\n" + data + "\r\n" + filePath + "\r\n" + e.Message;
                        textWindow.Show();
                    }
                }
            }
            else
            {
                string url = Language.Get("server.url");
                webClient.DownloadFile(url + data, filePath);
            }
        }
        /// <summary>
        /// Invalid Base64 makes Convert.FromBase64String throw before any file is touched, and an
        /// empty string yields a zero-length file.
        /// </summary>
        public static void DownloadForMemoryStream(string data, string filePath)
        {
            //Converting file to bytes array.
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
            byte[] bytes = ms.ToArray();
            string directory = System.IO.Path.GetDirectoryName(filePath);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.Create(filePath).Close();
            //Write the bytes array into file.
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
            }
        }
       
        
    }
    /// <summary>
    /// Its three members match public methods every object already has, so a class that lists this
    /// interface needs no further members.
    /// </summary>
    public interface IPrintTheDownloadUtils
    {
        bool Equals(object obj);

        int GetHashCode();

        string ToString();
    }
}
