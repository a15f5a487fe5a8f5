using System;
using System.IO;

namespace TorviLix {

// The content server of the product data: the UI language, download addresses and downloads, and the
// local content index the browser keeps up to date.
public static class QpdSrv {

  public static short defaultUILanguage() {
    return CQpdSrv.defaultUILanguage();
  }

  public static unsafe bool getDownloadAddress(string key, ref string address) {
    if (key == null)
      return false;

    fixed (char* k = key) {
      char* a = CQpdSrv.downloadAddress(k);
      if (a == null)
        return false;
      address = new string(a);
    }
    return true;
  }

  public static unsafe bool downloadFile(string url, ref MemoryStream data) {
    if (url == null)
      return false;

    int size = 0;
    fixed (char* u = url)
      return CPng.toStream(CQpdSrv.downloadFile(u, &size), size, ref data);
  }

  public static bool isContentIndexUpdateChecked() {
    return CQpdSrv.isContentIndexUpdateChecked();
  }

  public static unsafe bool checkContentIndexUpdate(ref string[] toAdd, ref string[] toDelete) {
    int adds = 0, dels = 0;
    if (!CQpdSrv.checkContentIndexUpdate(&adds, &dels))
      return false;

    toAdd = new string[adds];
    toDelete = new string[dels];
    for (int i = 0; i < adds; ++i)
      toAdd[i] = new string(CQpdSrv.contentIndexChange(true, i));
    for (int i = 0; i < dels; ++i)
      toDelete[i] = new string(CQpdSrv.contentIndexChange(false, i));
    return true;
  }

  public static unsafe bool updateContentIndexOf(string file) {
    fixed (char* f = file)
      return CQpdSrv.updateContentIndexOf(f);
  }

  public static unsafe bool deleteContentIndexOf(string file) {
    fixed (char* f = file)
      return CQpdSrv.deleteContentIndexOf(f);
  }
}  // class

}  // namespace
