// Plain stand-in of the native product-data core: what the product browser asks of a node beside the
// tree (the node itself, its additional tools) and the content server of TorviLix's QpdSrv: the UI
// language, download addresses (a folder <key> beside the catalogue, as a file address), downloads
// (any address WebRequest reads, file: too) and the local content index of the catalogue (a text file,
// QPD_CONTENT_INDEX or %TEMP%\QpdContentIndex.txt, one "file|size|time" line per indexed QPD file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using QpdCore;
using UnmanagedLib;

public unsafe partial struct CQpdProductSearch
{
    /// <summary>The node itself as result 0 (with its full id, code and description): 1, or -1 for an unknown node.</summary>
    public static short nodeInfo(CQpdProductSearch* p, char* nodeId)
    {
        SearchImpl si = s(p);
        string id = new string(nodeId);
        string[] f = SearchImpl.fields(id);
        List<SearchNode> l;
        if (f[0] == "R")
            l = new List<SearchNode> { new SearchNode { id = "R", code = "", desc = "" } };
        else if (f[0] == "F" || f[0] == "S")
        {
            Catalogue.Family fam = si.family(f);
            l = fam == null ? new List<SearchNode>() : f[0] == "F" ? new List<SearchNode> { si.familyNode(fam) }
                : si.sizeNodes(fam).Where(n => SearchImpl.fields(n.id)[5] == f[5]).ToList();
        }
        else
        {
            if (ownerOf(p, nodeId) != 1) return -1;
            fixed (char* o = si.results[0].id)
                if (subNodesOf(p, o) < 0) return -1;
            l = si.results.Where(n => n.id == id).ToList();
        }
        si.results = l;
        if (l.Count == 0)
        {
            si.fail(2, "unknown node " + id);
            return -1;
        }
        return 1;
    }

    /// <summary>Whether a family or size node's product names a web link (webLink) or a design program (designSoftware).</summary>
    public static bool additionalToolsOf(CQpdProductSearch* p, char* nodeId, bool* webLink, bool* designSoftware)
    {
        QpdProduct pr = s(p).product(new string(nodeId));
        if (pr == null) return false;
        *webLink = !string.IsNullOrEmpty(pr.attr("webLink"));
        *designSoftware = !string.IsNullOrEmpty(pr.attr("designSoftware"));
        return true;
    }
}

public static unsafe class CQpdSrv
{
    private class Impl : NativeObject
    {
        public byte* data;
        public bool checkedIndex;
        public List<string> adds = new List<string>(), dels = new List<string>();
    }

    private static readonly Impl s_srv = new Impl();

    private static string indexFile
    {
        get
        {
            string f = Environment.GetEnvironmentVariable("QPD_CONTENT_INDEX");
            return string.IsNullOrEmpty(f) ? Path.Combine(Path.GetTempPath(), "QpdContentIndex.txt") : f;
        }
    }

    private static Dictionary<string, string> readIndex()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        if (File.Exists(indexFile))
            foreach (string l in File.ReadAllLines(indexFile))
                if (l.IndexOf('|') > 0) d[l.Substring(0, l.IndexOf('|'))] = l;
        return d;
    }

    private static string entryOf(string file)
    {
        FileInfo fi = new FileInfo(Path.Combine(Catalogue.defaultFolder, file));
        return fi.Exists ? file + "|" + fi.Length + "|" + fi.LastWriteTimeUtc.Ticks : null;
    }

    private static void writeIndex(Dictionary<string, string> d)
    {
        File.WriteAllLines(indexFile, d.Values.OrderBy(x => x, StringComparer.Ordinal).ToArray());
        // the searches read the catalogue again
        lock (Catalogue.s_cache) Catalogue.s_cache.Remove(Catalogue.defaultFolder);
    }

    /// <summary>The language the descriptions are shown in (1512 English).</summary>
    public static short defaultUILanguage()
    {
        return 1512;
    }

    /// <summary>The address of a kind of download: the folder named key beside the catalogue, null when it is not there.</summary>
    public static char* downloadAddress(char* key)
    {
        string dir = Path.Combine(Catalogue.defaultFolder, new string(key));
        lock (s_srv) return Directory.Exists(dir) ? s_srv.wstr(new Uri(dir).AbsoluteUri) : null;
    }

    /// <summary>The bytes at the address (owned by the server until the next download), null when it cannot be read.</summary>
    public static byte* downloadFile(char* url, int* size)
    {
        byte[] bytes;
        try
        {
            using (WebResponse r = WebRequest.Create(new string(url)).GetResponse())
            using (Stream st = r.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                st.CopyTo(ms);
                bytes = ms.ToArray();
            }
        }
        catch (Exception)
        {
            return null;
        }
        lock (s_srv)
        {
            if (s_srv.data != null) s_srv.disown(s_srv.data);
            s_srv.data = (byte*)s_srv.ownNew((ulong)Math.Max(bytes.Length, 1), null);
            for (int i = 0; i < bytes.Length; i++) s_srv.data[i] = bytes[i];
            *size = bytes.Length;
            return s_srv.data;
        }
    }

    public static bool isContentIndexUpdateChecked()
    {
        return s_srv.checkedIndex;
    }

    /// <summary>Compares the catalogue with the index: files to add (new or changed) and to delete (gone); read with contentIndexChange.</summary>
    public static bool checkContentIndexUpdate(int* adds, int* dels)
    {
        lock (s_srv)
        {
            try
            {
                Dictionary<string, string> d = readIndex();
                List<string> files = Directory.GetFiles(Catalogue.defaultFolder, "*.qpd").Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToList();
                s_srv.adds = files.Where(f => !d.ContainsKey(f) || d[f] != entryOf(f)).ToList();
                s_srv.dels = d.Keys.Where(f => !files.Contains(f)).ToList();
            }
            catch (Exception)
            {
                return false;
            }
            *adds = s_srv.adds.Count;
            *dels = s_srv.dels.Count;
            s_srv.checkedIndex = true;
            return true;
        }
    }

    /// <summary>The i:th file to add (add true) or to delete from the last check.</summary>
    public static char* contentIndexChange(bool add, int i)
    {
        lock (s_srv) return s_srv.wstr((add ? s_srv.adds : s_srv.dels)[i]);
    }

    public static bool updateContentIndexOf(char* file)
    {
        lock (s_srv)
        {
            Dictionary<string, string> d = readIndex();
            string f = new string(file), e = entryOf(f);
            if (e == null) return false;
            d[f] = e;
            writeIndex(d);
            return true;
        }
    }

    public static bool deleteContentIndexOf(char* file)
    {
        lock (s_srv)
        {
            Dictionary<string, string> d = readIndex();
            if (!d.Remove(new string(file))) return false;
            writeIndex(d);
            return true;
        }
    }
}
