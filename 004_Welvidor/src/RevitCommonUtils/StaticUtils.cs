/*
 * Static helpers for a Revit add-in: culture-independent number text conversion, reading and
 * writing element parameters, temp files and registry strings, gzip file compression, embedded
 * images, and a few name, family and geometry routines. Each method stands alone, and the class
 * keeps no state. Most file and registry helpers catch any exception, show its message in a modal
 * message box and return null or false, so callers only need to test the return value. Parameter
 * helpers return false when the element has no matching parameter, and leave the ref argument
 * untouched in that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.IO.Compression;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Welvidor.RevitAPI.Element;
using Welvidor.SymbolUtils;


namespace Welvidor.RevitCommonUtils
{
    public class StaticUtils
    {
        /// <summary>
        /// Parses text as a number whether it uses a comma or a dot as the decimal separator. It
        /// switches the thread to en-US, turns every comma into a dot, and converts. For example,
        /// "1,5" becomes "1.5" and then 1.5. Text with both separators, such as "1,234.5", becomes
        /// "1.234.5", which throws FormatException and yields -1. Too large a value also yields -1.
        /// </summary>
        public static double StringToDouble(string systemString)
        {
      Thread currentThread = null;
      double retVal = 0;
      string decimalPointString = null;
      System.Globalization.CultureInfo currentCulture = null;

      currentThread = System.Threading.Thread.CurrentThread;
      currentCulture = currentThread.CurrentCulture;
      // The conversion follows the thread culture, so pinning en-US makes the dot the decimal
      // separator on any machine.
      currentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
      decimalPointString = systemString.Replace(",", ".");
      retVal = 0.0;
      try
      {
        try
        {
          retVal = Convert.ToDouble(decimalPointString);
        }
        catch (FormatException)
        {
          return -1;
        }
        catch (OverflowException)
        {
          return -1;
        }
      }
      finally
      {
        // restore PC regional/language setting
        currentThread.CurrentCulture = currentCulture;
      }

      return retVal;
        }

        /// <summary>
        /// Formats a number with an en-US dot separator, the inverse of StringToDouble. For
        /// example, 2.5 gives "2.5" even when the machine's regional settings use a comma.
        /// </summary>
        public static string DoubleToString(double doubleValue)
        {
      Thread currentThread = null;
      string systemString = null;
      System.Globalization.CultureInfo currentCulture = null;

      currentThread = System.Threading.Thread.CurrentThread;
      currentCulture = currentThread.CurrentCulture;
      currentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
      systemString = Convert.ToString(doubleValue);
      currentThread.CurrentCulture = currentCulture; // return windows region/language setting

      return systemString;

        }
    
    
    
    
    
    
    
        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref ElementId elemID, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          elemID = param.AsElementId();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref double dvar, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          dvar = param.AsDouble();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref int ivar, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          ivar = param.AsInteger();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref string paramValue, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          // A parameter with no string value gives an empty string, so callers never receive null
          // from this overload.
          paramValue = (param.AsString() != null) ? param.AsString() : "";

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref ElementId elemID, string paramName)
        {
          Parameter param = null;

          // Finds the parameter by its display name rather than by a built-in id, so the result
          // depends on the name the element shows.
          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          elemID = param.AsElementId();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref double dvar, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          dvar = param.AsDouble();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref int ivar, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          ivar = param.AsInteger();

          return true;
        }

        [Obsolete("StaticUtils::getParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean getParameter(Element element, ref string paramValue, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          paramValue = (param.AsString() != null) ? param.AsString() : "";

          return true;
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, double paramValue, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, int paramValue, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, string paramValue, BuiltInParameter paramID)
        {
          Parameter param = null;

          param = element.get_Parameter(paramID);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, double paramValue, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, int paramValue, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::setParameter is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean setParameter(Element element, string paramValue, string paramName)
        {
          Parameter param = null;

          param = element.LookupParameter(paramName);
          if (param == null)
            return false;

          return param.Set(paramValue);
        }

        [Obsolete("StaticUtils::parameterExists is obsolete in MCREV 2015.4, please use CElementParameter instead.")]
        public static Boolean parameterExists(Element element, string paramName)
        {  
          return element.LookupParameter(paramName) != null;
        }

        /// <summary>
        /// Returns the user's temp folder path, or null after showing the error.
        /// </summary>
        public static String getTempPath()
        {
      string tempPath = null;
      Exception e = null;

      try
      {
        tempPath = Path.GetTempPath();
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "File handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return null;
      }

      return tempPath;
        }

        /// <summary>
        /// Returns a unique temp file path that does not exist on disk yet.
        /// </summary>
        public static String getTempFileName()
        {
      string tempFileName = null;
      Exception e = null;

      try
      {
        // GetTempFileName creates a zero-byte file to reserve the unique name. Deleting it right
        // away leaves only the path for the caller to create later.
        tempFileName = Path.GetTempFileName();
        File.Delete(tempFileName);
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "File handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return null;
      }

      return tempFileName;
        }

        /// <summary>
        /// Returns true when File.Delete completes without throwing. File.Delete does not throw for
        /// a file that is absent, so true does not mean a file was actually removed.
        /// </summary>
        public static Boolean deleteDiskFile(string filePath)
        {
      Exception e = null;

      try
      {
        File.Delete(filePath);
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "File handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }

      return true;
        }

        public static Boolean saveDocumentAs(Document document, string filePath)
        {
      SaveAsOptions options = null;
      Exception e = null;

      options = new SaveAsOptions();
      // Lets the save replace a file already at filePath instead of throwing.
      options.OverwriteExistingFile = true;
      try
      {
        document.SaveAs(filePath, options);
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "File handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }

      return true;
        }

        /// <summary>
        /// Sets value only when the registry holds a string there. It returns false and leaves
        /// value unchanged when the key or value is absent.
        /// </summary>
        public static Boolean readStringFromRegistry(string keyName, string valueName, ref string value)
        {
      string regValue = null;
      Exception e = null;

      try
      {
        // GetValue returns null for a missing key or value. The cast throws InvalidCastException
        // for a non-string value such as a DWORD, and the catch below handles that.
        regValue = (string)(Microsoft.Win32.Registry.GetValue(keyName, valueName, null));
        if (regValue != null)
          value = regValue; // write output value
        else
          return false;
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "Windows registry handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }

      return true;
        }

        /// <summary>
        /// Creates the key if needed and stores value as a string. It returns false after showing
        /// the message box when the write throws, for example when access is denied.
        /// </summary>
        public static Boolean writeStringToRegistry(string keyName, string valueName, string value)
        {
      Exception e = null;

      try
      {
        Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
      }
      catch (Exception ee)
      {
        e = ee;
        System.Windows.Forms.MessageBox.Show(e.Message, "Windows registry handling error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }

      return true;
        }

        public static String getPluginVersion(object caller)
        {
      string version = null;
      version = "";

      try
      {
        version = System.Diagnostics.FileVersionInfo.GetVersionInfo(caller.GetType().Assembly.Location).FileVersion;
        // When the version has no dot, LastIndexOf returns -1 and Remove throws
        // ArgumentOutOfRangeException. The exception is caught, and the full version string
        // assigned on the previous line is returned.
        version = version.Remove(version.LastIndexOf("."));
      }
      catch (FileNotFoundException)
      {
      }
      catch (ArgumentOutOfRangeException)
      {
      }
      catch (ArgumentNullException)
      {
      }

      return version;
        }

        /// <summary>
        /// Writes a gzip copy of inputFilePath to outputFilePath, replacing any existing output
        /// file.
        /// </summary>
        public static Boolean CompressGzipFile(string inputFilePath, string outputFilePath)
        {
      GZipStream gzipStream = null;
      byte[] data = null;
      Boolean retVal = true;
      FileStream fileStream = null;
      Exception e = null;

      try
      {
        fileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write);
        gzipStream = new GZipStream(fileStream, CompressionMode.Compress);
        // Reads the whole input into memory at once, so the file size is limited by available
        // memory.
        data = File.ReadAllBytes(inputFilePath);
        gzipStream.Write(data, 0, data.Length); // write to file
        // Closing the gzip stream first flushes the compressed trailer into fileStream before that
        // stream is closed. Reversing the order would cut off the output.
        gzipStream.Close();
        fileStream.Close();

      }
      catch (Exception exc)
      {
        e = exc;
        System.Windows.Forms.MessageBox.Show(e.Message, "File compression error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }
      finally
      {
        // Disposes both streams when an exception stops the code before the Close calls. After a
        // normal close, disposing again does nothing.
        if (gzipStream != null) gzipStream.Dispose();
        if (fileStream != null) fileStream.Dispose();
      }

      return retVal;
        }

        /// <summary>
        /// Inflates a gzip file into outputFilePath, replacing any existing file. A corrupt or
        /// non-gzip input throws during the read, which shows the error and returns false, but an
        /// output file may already exist by then.
        /// </summary>
        public static Boolean DecompressGzipFile(string inputFilePath, string outputFilePath)
        {
      GZipStream gzipStream = null;
      FileStream inputFileStream = null;
      FileStream outputFileStream = null;
      byte[] buffer = null;
      Boolean retVal = true;
      Exception e = null;
      int totalRead = 0;

      try
      {
        inputFileStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read); // disk file to decompress
        gzipStream = new GZipStream(inputFileStream, CompressionMode.Decompress);
        outputFileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write); // disk file for decompressed data
        buffer = new byte[4096];

        // Copies in blocks of up to 4096 bytes. Read returns 0 only at the end of the compressed
        // data, so a short read does not end the loop early.
        while (true)
        {
            totalRead = gzipStream.Read(buffer, 0, buffer.Length);
            if (totalRead == 0)
            {
                break;
            }
            outputFileStream.Write(buffer, 0, totalRead);
        }
        inputFileStream.Close();
        gzipStream.Close();
        outputFileStream.Close();

      }
      catch (Exception exc)
      {
        e = exc;
        System.Windows.Forms.MessageBox.Show(e.Message, "File decompression error", System.Windows.Forms.MessageBoxButtons.OK);
        return false;
      }
      finally
      {
        if (gzipStream != null) gzipStream.Dispose();
        if (inputFileStream != null) inputFileStream.Dispose();
        if (outputFileStream != null) outputFileStream.Dispose();
      }

      return retVal;
        }

        /// <summary>
        /// The bitmap branch below needs this native call to free the GDI bitmap handle that
        /// GetHbitmap allocates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Loads a WPF image from a manifest resource. The name must be the full resource name.
        /// Names containing ".bmp" anywhere, in any case, are decoded as BMP, and every other name
        /// is decoded as PNG.
        /// </summary>
        public static ImageSource GetEmbeddedImage(Assembly assembly, String imageName)
        {
      Stream stream = null;
      ImageSource imageSource = null;
      PngBitmapDecoder pngDecoder = null;
      System.Drawing.Bitmap bitmap= null;

      stream = assembly.GetManifestResourceStream(imageName);
      if (imageName.ToLower().Contains(".bmp"))
      {
        bitmap =  new System.Drawing.Bitmap(stream);
        // An all-zero rectangle asks CreateBitmapSourceFromHBitmap to copy the entire bitmap.
        System.Windows.Int32Rect rect = new System.Windows.Int32Rect();
        IntPtr hBitmap = bitmap.GetHbitmap();
        imageSource =  System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, rect,  System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        // The WPF source keeps its own pixel copy, so the handle can be freed now. Without this
        // call, each call would hold a GDI handle.
        DeleteObject(hBitmap);
        bitmap.Dispose();
        stream.Dispose();
      }
      else
      {
        pngDecoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
        // Only the first frame is used.
        imageSource = pngDecoder.Frames[0];
      }

      return imageSource;
        }

        /// <summary>
        /// Adds one to the digits at the end of the string, for example "Level 9" gives "Level 10".
        /// Leading zeros are dropped, so "A007" gives "A8". A string that ends in a non-digit, such
        /// as "Wall", comes back unchanged.
        /// </summary>
        public static string increaseNumberEndOfStr(string stringWithNumber)
        {
      string regexPattern = null;
      Match match = null;
      int number = 0;
      string outputStr = null;

      regexPattern = @"\d+$";
      match = Regex.Match(stringWithNumber, regexPattern);
      if (match.Success)
      {
        int.TryParse(match.Value, out number);
        number = number + 1; // update number
        // Keeps everything before the matched digits and appends the new number in place of them.
        outputStr = stringWithNumber.Substring(0, match.Index);
        outputStr = outputStr + number;

        return outputStr;
      }
      else
        return stringWithNumber; // return string unchanged
        }

        /// <summary>
        /// Strips the characters listed below in place, for example "A:B?.rfa" becomes "AB.rfa".
        /// The caller's variable is updated through ref.
        /// </summary>
        public static void RemoveIllegalRfaCharacters(ref string fileName)
        {
      // characters a file name cannot hold
      foreach (char c in "\\/:*?\"<>|")
        fileName = fileName.Replace(c.ToString(), "");
        }

        /// <summary>
        /// Works like RemoveIllegalRfaCharacters but with the name character set below. The dot is
        /// not in this set, so it is kept.
        /// </summary>
        public static void RemoveIllegalRevitCharacters(ref string name)
        {
      // characters a family, type or parameter name cannot hold
      foreach (char c in "\\:{}[]|;<>?`~")
        name = name.Replace(c.ToString(), "");
        }

        /// <summary>
        /// Returns a family of the given category named like the file, without its extension. It
        /// reuses a family already in the project and loads from disk only when no match is found,
        /// so calling it again with the same path does not reload.
        /// </summary>
        public static Family loadFamilyFromDisk(Document project, BuiltInCategory category, string filePath)
        {
      string familyName = null;
      Family loadedFamily = null;
      Exception e = null;
      AutomaticFamilyLoadOptions loadOptions = null;

      familyName = System.IO.Path.GetFileNameWithoutExtension(filePath);
      loadedFamily = CElementIter.findFamily(project, category, familyName);
      if (loadedFamily != null) // previously loaded
        return loadedFamily;
      // load new family
      try
      {
        loadOptions = new AutomaticFamilyLoadOptions();
        // LoadFamily changes the document, so the caller must have an open transaction.
        project.LoadFamily(filePath, loadOptions, out loadedFamily);
        (loadOptions as IDisposable)?.Dispose();
      }
      catch (Exception ee)
      {
        e = ee;
        // A failure is logged to the Revit journal instead of shown to the user, and the method
        // returns null.
        project.Application.WriteJournalComment("StaticUtils::loadFamilyFromDisk\n" + e.ToString(), false);
        return null;
      }

      return loadedFamily;
        }

        /// <summary>
        /// Returns the signed distance from point to plane: positive on the side the normal points
        /// to, negative on the other side, and zero on the plane. For example, with normal (0,0,1)
        /// and origin (0,0,2), D is -2, and point (1,1,5) gives (5-2)/1 = 3, while point (0,0,0)
        /// gives -2.
        /// </summary>
        public static double distanceTo(XYZ point, Plane plane) {
      double A;
      double B;
      double C;
      double D;
      double retVal;
            
            A = plane.Normal.X;
            B = plane.Normal.Y;
            C = plane.Normal.Z;

            // Builds the plane equation Ax+By+Cz+D=0 so that the origin satisfies it.
            D = - (A * plane.Origin.X + B * plane.Origin.Y + C * plane.Origin.Z);

            // Dividing by the normal's length gives correct distances even when the normal is not
            // unit length.
            retVal = (A * point.X + B * point.Y + C * point.Z + D)/Math.Sqrt(A * A + B * B + C * C);

           return retVal;
        }

        /// <summary>
        /// Returns the first element type that CElementIter.firstElementType finds for the
        /// category, but only when isType is true. It returns null when isType is false or when no
        /// type is found.
        /// </summary>
        public static Element createTemporaryElement(Document document, BuiltInCategory category, Boolean isType)
        {
      Element element = null;

      element = CElementIter.firstElementType(document, category);

      if (element == null)
        return null; // failed to create element

      if (isType)
        return element;
      // the category is not type category
      else
        return null; // failed to create element
  
        }
    }
}
