/*
 * Wraps WPF clipboard reads and writes in retry loops that catch COMException, which the clipboard
 * can throw while another process holds it open, and sleep between attempts. Reads return null and
 * writes return false once the retries run out. A separate helper copies a data object into a new
 * DataObject, format by format.
 */
using System.Runtime.InteropServices;
using System.Threading;
namespace DraleDex.Clipboard;

using Clipboard = System.Windows.Clipboard;

public static class ClipboardHelper
{
    public static System.Windows.IDataObject GetClipboardDataObject(int retryCount = 10, int delayMilliseconds = 50)
    {
        // Stays null if every attempt throws, or if retryCount is zero or less so the loop never
        // runs.
        System.Windows.IDataObject dataObject = null;
        for(int i = 0; i < retryCount; i++)
        {
            try
            {
                dataObject = Clipboard.GetDataObject();
                break;
            }
            catch(COMException)
            {
                Thread.Sleep(delayMilliseconds);
            }
        }

        return dataObject;
    }

    public static bool TrySetClipboardText(string text, int retryCount = 10, int delayMilliseconds = 50)
    {
        for(int i = 0; i < retryCount; i++)
        {
            try
            {
                Clipboard.SetText(text);
                // Flush renders the data onto the clipboard so it stays there after this
                // application exits.
                Clipboard.Flush();
                return true;
            }
            catch(COMException)
            {
                Thread.Sleep(delayMilliseconds);
            }
        }

        // With the defaults, this means 10 failed attempts and about 500 ms of sleeping.
        return false;
    }

    public static bool TrySetClipboardData(System.Windows.IDataObject dataObject, int retryCount = 10, int delayMilliseconds = 50)
    {
        for(int i = 0; i < retryCount; i++)
        {
            try
            {
                // Passing true asks the clipboard to keep the data after the application exits.
                Clipboard.SetDataObject(dataObject, true);
                Clipboard.Flush();
                return true;
            }
            catch(COMException)
            {
                Thread.Sleep(delayMilliseconds);
            }
        }

        return false;
    }

    public static System.Windows.IDataObject CloneClipboardData(System.Windows.IDataObject data)
    {
        if(data is null)
        {
            return null;
        }

        string[] formats = data.GetFormats();
        var clonedData = new System.Windows.DataObject();

        // GetFormats with no arguments also lists formats the source can convert to, and each one
        // is set on the copy.
        foreach(string format in formats)
        {
            object content = data.GetData(format);
            clonedData.SetData(format, content);
        }

        return clonedData;
    }
}
