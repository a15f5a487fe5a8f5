/*
 * Supplies preview image file paths for list items and keeps a map from product id to PNG files in
 * a TmpImages folder under the temp path. LoadProductImages sets cached paths at once and hands
 * the rest to CThreadManager, where each image is rendered from product geometry or downloaded
 * from the preview address, saved as a PNG with a random name and recorded in the map. The single
 * instance is created on first use. ClearCache deletes the files but keeps the map entries;
 * SetFromCache treats those entries as misses because it checks that the file still exists.
 */
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.Common;
using BrowserControlLib.Utils;
using TorviLix;
using Qdraw;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

namespace QProductBrowse.QProductBrowserForm
{
    internal sealed class CImageManager
    {
      private string m_ImgFolder;
      public string ImgFolder
      {
        get { return m_ImgFolder; }
        set { m_ImgFolder = value; }
      }

      private string m_imgDownloadAddress;

      private Dictionary<string, string> m_ImgCache;

      public Dictionary<string, string> ImgCache
      {
        get { return m_ImgCache; }
        set { m_ImgCache = value; }
      }

      /// <summary>
      /// Filled by LoadProductImages and read by LoadImagesInThread; each call to LoadProductImages
      /// replaces the list.
      /// </summary>
      List<CListItemVM> m_notLoadedImages;

      /// <summary>
      /// Gets the single instance of the image manager.
      /// </summary>
      /// <value>The instance.</value>
      public static CImageManager Instance
      {
        get
        {
          return instance;
        }
      }
      private static readonly CImageManager instance = new CImageManager();

      /// <summary>
      /// Only paths to existing files are cached; adding the same key again throws, and the catch
      /// replaces the old path.
      /// </summary>
      public void AddImageToCache(string pKey, string pPath)
      {
        if (!File.Exists(pPath))
          return;

        try
        {
          m_ImgCache.Add(pKey, pPath);
        }
        catch (Exception) { m_ImgCache.Remove(pKey); m_ImgCache.Add(pKey, pPath); }
      }

      public void LoadProductImages(List<CListItemVM> pItems)
      {
        m_notLoadedImages = new List<CListItemVM>();

        foreach (var item in pItems)
        {
          if (SetFromCache(item))
          {
            continue;
          }

          m_notLoadedImages.Add(item);
        }

        // The uncached items get their ProductImage only when LoadImagesInThread runs through
        // CThreadManager.
        CThreadManager.instance.loadListPreviewImages(LoadImagesInThread);
      }

      public void Close()
      {
        Instance.ClearCache();
      }

      /// <summary>
      /// A file that can't be deleted, for example because it is still open, is skipped without
      /// error.
      /// </summary>
      public void ClearCache()
      {
        if (!Directory.Exists(m_ImgFolder))
          return;

        DirectoryInfo di = new DirectoryInfo(m_ImgFolder);
        if(di != null)
        {
          foreach(FileInfo fi in di.GetFiles())
          {
            try
            {
              fi.Delete();
            }
            catch (Exception) { }
          }
        }
      }

      #region Private methods

      CImageManager()
      {
        m_ImgFolder = Path.GetTempPath() + "TmpImages";

        if (!Directory.Exists(m_ImgFolder))
          Directory.CreateDirectory(m_ImgFolder);

        // Falls back to an empty download address when the server returns none.
        if (!TorviLix.QpdSrv.getDownloadAddress("mrvPreviews", ref m_imgDownloadAddress))
          m_imgDownloadAddress = string.Empty;

        m_ImgCache = new Dictionary<string, string>();
      }

      /// <summary>
      /// Prefers to render the product's 3D geometry as a 100x100 PNG on the geometry control's
      /// background colour; without geometry it downloads the preview file. An
      /// AccessViolationException leaves draw false, and any failed draw or download yields the
      /// no-preview image resized to the same size.
      /// </summary>
      static Image GetImageFromServer(TorviLix.CProductSearchItem pPsi)
      {
        MemoryStream ms = new MemoryStream();
        C3dGeometry pgeo = new C3dGeometry();
        Size size = new Size(100, 100);
        TorviLix.CProductSearch ps = CThreadManager.instance.productSearcherByThread(Thread.CurrentThread);
        bool draw = false;

        try
        {
          if (ps.getProductGeometry(ref pPsi, ref pgeo))
          {
            Color bg = BrowserControlLib.CGeometryControl.gmBackgroundColor();
            pgeo.setRenderBkgColor(bg.R, bg.G, bg.B);
            draw = pgeo.drawPng(ref ms, (short)size.Width, (short)size.Height);
          }
          else
          {
            string url = Instance.m_imgDownloadAddress + @"/" + CProductItemUtils.previewFileName(pPsi);
            draw = TorviLix.QpdSrv.downloadFile(url, ref ms);
          }
        }
        catch (AccessViolationException) { }

        Image img;
        if (draw)
          img = Image.FromStream(ms);
        else
        {
          img = QProductBrowse.Properties.images.no_preview_available;
          img = ImageUtils.CreateResizedBitmap(img, size.Width, size.Height, System.Drawing.Color.Transparent);
        }

        return img;
      }

      static void LoadFromServer(CListItemVM pItem)
      {
        string validFilePath;
        Image img = GetImageFromServer(pItem.Model.productItem);

        // The random file name keeps images of different products, and files from earlier loads,
        // from overwriting each other.
        validFilePath = Path.Combine(Instance.ImgFolder, Path.GetRandomFileName() + ".png");
        img.Save(validFilePath);
        img.Dispose();

        Instance.AddImageToCache(pItem.Model.productItem.id, validFilePath);

        pItem.ProductImage = validFilePath;
      }

      /// <summary>
      /// Misses when the id is unknown or when its file has since been deleted.
      /// </summary>
      bool SetFromCache(CListItemVM pItem)
      {
        string img;
        if (!m_ImgCache.TryGetValue(pItem.Model.productItem.id, out img) || !File.Exists(img))
        {
          return false;
        }
        else
        {
          pItem.ProductImage = img;
          return true;
        }
      }

      void LoadImagesInThread()
      {
        foreach (var item in m_notLoadedImages)
          LoadFromServer(item);
      }
      #endregion
    }
}
