// Plain stand-in of the native product-data core: the native functions as the decompiled code names
// them (Module1, NativeModule, NativeMemory), the C runtime functions among them, and the deleters under
// all their names. Every deleter ends the object and frees its memory (UnmanagedLib.NativeHeap.free).
using System;
using QpdCore;
using UnmanagedLib;
using Welvidor.Revit;
using Welvidor.Revit.Qmodel;

namespace Welvidor.RevitCommonUtils
{
    public static unsafe class Module1
    {
        #region RFA model of a Q model

        /// <summary>The design plane with the id, null when none.</summary>
        public static CQmrDsgPlane* gqd(CQmodelRfa* qmr, int plnId)
        {
            foreach (QmPlane pl in CQmodelRfa.impl(qmr).planes)
                if (pl.id == plnId) return (CQmrDsgPlane*)pl.self;
            return null;
        }

        /// <summary>Name of the variable that gives the design plane's offset, "" when the offset is fixed.</summary>
        public static char* gnr(CQmrDsgPlane* pl)
        {
            return StaticText.get(NativeHeap.get<QmPlane>(pl).var ?? "");
        }

        /// <summary>First variable.</summary>
        public static CQmrVariable* gpl(CQmodelRfa* qmr)
        {
            CQmodelRfa.Impl m = CQmodelRfa.impl(qmr);
            return m.variables.Count == 0 ? null : (CQmrVariable*)m.variables[0].self;
        }

        /// <summary>Next variable.</summary>
        public static CQmrVariable* gmv(CQmrVariable* v)
        {
            return (CQmrVariable*)NativeHeap.get<QmVariable>(v).next;
        }

        /// <summary>Name of the variable.</summary>
        public static char* gmw(CQmrVariable* v)
        {
            return StaticText.get(NativeHeap.get<QmVariable>(v).name);
        }

        /// <summary>Value of the variable (mm, 1/0 for yes/no).</summary>
        public static double gmy(CQmrVariable* v)
        {
            return NativeHeap.get<QmVariable>(v).value;
        }

        /// <summary>First connection point.</summary>
        public static CQmrConnectionPoint* gpp(CQmodelRfa* qmr)
        {
            CQmodelRfa.Impl m = CQmodelRfa.impl(qmr);
            return m.connections.Count == 0 ? null : (CQmrConnectionPoint*)m.connections[0].self;
        }

        /// <summary>Next connection point.</summary>
        public static CQmrConnectionPoint* gox(CQmrConnectionPoint* c)
        {
            return (CQmrConnectionPoint*)NativeHeap.get<QmConnection>(c).next;
        }

        /// <summary>Connection type id (201-259 duct, 301-699 pipe, ...).</summary>
        public static int gpb(CQmrConnectionPoint* c)
        {
            return NativeHeap.get<QmConnection>(c).typeId;
        }

        /// <summary>Is the connection round.</summary>
        public static bool gpc(CQmrConnectionPoint* c)
        {
            return NativeHeap.get<QmConnection>(c).round;
        }

        /// <summary>Name of the diameter parameter.</summary>
        public static char* gpe(CQmrConnectionPoint* c)
        {
            return StaticText.get(NativeHeap.get<QmConnection>(c).d);
        }

        /// <summary>Name of the width parameter.</summary>
        public static char* gpf(CQmrConnectionPoint* c)
        {
            return StaticText.get(NativeHeap.get<QmConnection>(c).w);
        }

        /// <summary>Name of the height parameter.</summary>
        public static char* gpg(CQmrConnectionPoint* c)
        {
            return StaticText.get(NativeHeap.get<QmConnection>(c).h);
        }

        /// <summary>Has the connection a variable that says whether it exists.</summary>
        public static bool gph(CQmrConnectionPoint* c)
        {
            return NativeHeap.get<QmConnection>(c).exists != null;
        }

        /// <summary>Name of that variable.</summary>
        public static char* gpi(CQmrConnectionPoint* c)
        {
            return StaticText.get(NativeHeap.get<QmConnection>(c).exists ?? "");
        }

        /// <summary>Has the solid a visibility parameter.</summary>
        public static bool gov(CQmrSolid* sd)
        {
            return NativeHeap.get<QmSolid>(sd).visible != null;
        }

        /// <summary>Name of the solid's visibility parameter.</summary>
        public static char* gow(CQmrSolid* sd)
        {
            return StaticText.get(NativeHeap.get<QmSolid>(sd).visible ?? "");
        }

        #endregion

        #region symbols and GM models

        /// <summary>Id of the symbol.</summary>
        public static char* glo(CMcSymbolModel* sm)
        {
            return sm->symbolId;
        }

        /// <summary>Number of nodes (primitives) of the GM model.</summary>
        public static int gik(CGmModel* gm)
        {
            return CGmModel.nodeCount(gm);
        }

        /// <summary>Deleting destructor of a GM model.</summary>
        public static void* dub(CGmModel* gm, uint flags)
        {
            NativeHeap.release(gm);
            if ((flags & 1u) != 0) NativeHeap.free(gm);
            return gm;
        }

        /// <summary>Deleting destructor of a symbol model.</summary>
        public static void* ebj(CMcSymbolModel* sm, uint flags)
        {
            NativeHeap.release(sm);
            if ((flags & 1u) != 0) NativeHeap.free(sm);
            return sm;
        }

        #endregion

        #region C runtime

        public static void delete(void* p)
        {
            NativeHeap.free(p);
        }

        public static void* malloc(ulong size)
        {
            return NativeHeap.alloc(size);
        }

        public static void* realloc(ulong p, ulong size)
        {
            return NativeHeap.realloc((void*)p, size);
        }

        public static void* memmove(long dest, void* src, ulong n)
        {
            Buffer.MemoryCopy(src, (void*)dest, (long)n, (long)n);
            return (void*)dest;
        }

        public static void free(void* p)
        {
            NativeHeap.free(p);
        }

        public static int wcscmp(char* a, char* b)
        {
            return string.CompareOrdinal(new string(a), new string(b));
        }

        #endregion
    }

    /// <summary>The native deleters under the names 004 calls them.</summary>
    public static unsafe class NativeModule
    {
        public static void delete(void* p)
        {
            NativeHeap.free(p);
        }

        public static void* destroySymbolModel(CMcSymbolModel* sm, uint flags)
        {
            return Module1.ebj(sm, flags);
        }

        public static void* deleteMcSymbolModel(CMcSymbolModel* sm, int flags)
        {
            return Module1.ebj(sm, (uint)flags);
        }

        public static void delCGmModel(CGmModel* gm)
        {
            NativeHeap.free(gm);
        }

        public static void delCReadQmd(CReadQmd* r)
        {
            NativeHeap.free(r);
        }
    }
}

namespace Welvidor.QmdLayer
{
    public static unsafe class NativeMemory
    {
        public static void delete(void* p)
        {
            UnmanagedLib.NativeHeap.free(p);
        }
    }
}
