/*
 * Runs one TWAIN acquisition as a console tool: the using block ties the manager's lifetime to
 * Main, and a fresh Program instance is handed to AcquireImage as the callback whose methods
 * report each stage. Only TwainException is caught, giving exit code 1 with its code and message;
 * a full run returns 0 after closing the source and then the manager.
 */
using System;
using System.Drawing;
using System.Xml;
using Dynamsoft.TWAIN;
using Dynamsoft.TWAIN.Enums;
using Dynamsoft.TWAIN.Interface;

// Lists the sources, opens the one given (index, default 0), sets resolution and pixel type and
// acquires, printing each page's size and the report's image parameters.
class Program : IAcquireCallback
{
    static int Main(string[] args)
    {
        using (var twain = new TwainManager(""))
        {
            try
            {
                twain.OpenSourceManager();
                for (short i = 0; i < twain.SourceCount; i++)
                    Console.WriteLine("source {0}: {1}", i, twain.SourceNameItems(i));
                // A non-numeric index throws FormatException, which the TwainException handler
                // does not catch.
                twain.SelectSourceByIndex(args.Length > 0 ? int.Parse(args[0]) : 0);
                twain.OpenSource();
                Console.WriteLine("opened {0}", twain.CurrentSourceName);
                twain.Resolution = args.Length > 1 ? float.Parse(args[1]) : 100;
                twain.PixelType = args.Length > 2 ? (TWICapPixelType)Enum.Parse(typeof(TWICapPixelType), args[2]) : TWICapPixelType.TWPT_GRAY;
                twain.IfShowUI = false;
                twain.IfDisableSourceAfterAcquire = true;
                twain.AcquireImage(new Program());
                twain.CloseSource();
                twain.CloseSourceManager();
                return 0;
            }
            catch (TwainException e)
            {
                Console.WriteLine("TwainException {0}: {1}", e.Code, e.Message);
                return 1;
            }
        }
    }

    public void OnPreAllTransfers() { Console.WriteLine("scanning"); }
    /// <summary>
    /// Returning true lets every page transfer; no page is refused.
    /// </summary>
    public bool OnPreTransfer() { return true; }

    public bool OnPostTransfer(Bitmap bit, string strInfo)
    {
        var report = new XmlDocument();
        report.LoadXml(strInfo);
        // strInfo is parsed as an XML document, and the inner markup of the first Image_Parameters
        // element found anywhere in it is printed after the page's pixel size and format.
        Console.WriteLine("page {0}x{1} {2}: {3}", bit.Width, bit.Height, bit.PixelFormat, report.SelectSingleNode("//Image_Parameters").InnerXml);
        return true;
    }

    public void OnPostAllTransfers() { Console.WriteLine("done"); }
    public void OnSourceUIClose() { Console.WriteLine("source closed its interface"); }
    public void OnTransferCancelled() { Console.WriteLine("cancelled"); }
    public void OnTransferError() { Console.WriteLine("transfer failed"); }
}
