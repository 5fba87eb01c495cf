// Stands in for the native host application: MFC's run-time class records and message maps.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>MFC's CRuntimeClass: +0 the class name (a native string), +4 the object size, +16 the base class.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CRuntimeClass
{
    [FieldOffset(0)] internal int m_lpszClassName;
    [FieldOffset(4)] internal int m_nObjectSize;
    [FieldOffset(16)] internal int m_pBaseClass;
}

internal unsafe partial class Module1
{
    // One run-time class record and one message map per native class, made on first use.
    static readonly Dictionary<string, IntPtr> s_runtimeClasses = new Dictionary<string, IntPtr>();
    static readonly Dictionary<string, IntPtr> s_messageMaps = new Dictionary<string, IntPtr>();

    /// <summary>The run-time class record of the named native class.</summary>
    internal static CRuntimeClass* RuntimeClassOf(string className)
    {
        lock (s_runtimeClasses)
        {
            if (!s_runtimeClasses.TryGetValue(className, out IntPtr p))
            {
                CRuntimeClass* rc = NativeNew<CRuntimeClass>();
                rc->m_lpszClassName = (int)NativeString(className);
                s_runtimeClasses[className] = p = (IntPtr)rc;
            }
            return (CRuntimeClass*)p;
        }
    }

    internal static string CRuntimeClass_GetName(CRuntimeClass* rc)
    {
        return new string((sbyte*)rc->m_lpszClassName);
    }

    /// <summary>The message map of the named native window class.</summary>
    internal static AFX_MSGMAP* MessageMapOf(string className)
    {
        lock (s_messageMaps)
        {
            if (!s_messageMaps.TryGetValue(className, out IntPtr p))
            {
                // +0 the owning class's run-time record, +4 the entries (none in the stand-in).
                int* map = (int*)@new(8);
                map[0] = (int)RuntimeClassOf(className);
                s_messageMaps[className] = p = (IntPtr)map;
            }
            return (AFX_MSGMAP*)p;
        }
    }

    /// <summary>The run-time class stored in an object's first word by its constructor.</summary>
    internal static CRuntimeClass* CObject_GetRuntimeClass(CObject* obj)
    {
        return (CRuntimeClass*)(*(int*)obj);
    }

    /// <summary>Constructs a native object of the named class: its first word names its run-time class.</summary>
    internal static T* ConstructCObject<T>(T* _this, string className, uint size) where T : unmanaged
    {
        CRuntimeClass* rc = RuntimeClassOf(className);
        rc->m_nObjectSize = (int)size;
        *(int*)_this = (int)rc;
        return _this;
    }

    /// <summary>Calls the deleter on the block while an exception unwinds a failed construction.</summary>
    internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> deleter, void* p)
    {
        deleter(p);
    }
    /// <summary>The named class's record, linked to its base class's record.</summary>
    internal static CRuntimeClass* RuntimeClassWithBase(string className, CRuntimeClass* baseClass)
    {
        CRuntimeClass* rc = RuntimeClassOf(className);
        rc->m_pBaseClass = (int)baseClass;
        return rc;
    }

    /// <summary>RUNTIME_CLASS(CnetmPlugInProxyCell).</summary>
    internal static CRuntimeClass* dgu()
    {
        return RuntimeClassWithBase("CnetmPlugInProxyCell", fel());
    }

    /// <summary>RUNTIME_CLASS(CnetmPlugIn).</summary>
    internal static CRuntimeClass* dgd()
    {
        return RuntimeClassWithBase("CnetmPlugIn", dgu());
    }

    /// <summary>RUNTIME_CLASS(CnetmDataSourcePlugIn).</summary>
    internal static CRuntimeClass* dee()
    {
        return RuntimeClassWithBase("CnetmDataSourcePlugIn", dgd());
    }

    /// <summary>RUNTIME_CLASS(CafcArrayCell).</summary>
    internal static CRuntimeClass* CafcArrayCell_GetThisClass()
    {
        return RuntimeClassWithBase("CafcArrayCell", ffu());
    }

    /// <summary>RUNTIME_CLASS(CcdDialog).</summary>
    internal static CRuntimeClass* CcdDialog_GetRuntimeClass()
    {
        return RuntimeClassOf("CcdDialog");
    }

    /// <summary>RUNTIME_CLASS(CcdSharedDialog).</summary>
    internal static CRuntimeClass* CcdSharedDialog_GetThisClass()
    {
        return RuntimeClassWithBase("CcdSharedDialog", CcdDialog_GetRuntimeClass());
    }

    /// <summary>RUNTIME_CLASS(CnetvSysWindowPlugInDlg).</summary>
    internal static CRuntimeClass* CnetvSysWindowPlugInDlg_GetThisClass()
    {
        return RuntimeClassWithBase("CnetvSysWindowPlugInDlg", CcdSharedDialog_GetThisClass());
    }

    /// <summary>RUNTIME_CLASS(CjmInstrument).</summary>
    internal static CRuntimeClass* fcm()
    {
        return RuntimeClassOf("CjmInstrument");
    }

    /// <summary>CObject::IsKindOf for the object whose address is kept as an int: 1 when its class is the class or derives from it.</summary>
    internal static int fco(int pObject, CRuntimeClass* pClass)
    {
        if (pObject == 0)
            return 0;
        for (CRuntimeClass* rc = CObject_GetRuntimeClass((CObject*)pObject); rc != null; rc = (CRuntimeClass*)rc->m_pBaseClass)
        {
            if (rc == pClass)
                return 1;
        }
        return 0;
    }

    internal static AFX_MSGMAP* CnetdLockWindowsDialog_GetThisMessageMap()
    {
        return MessageMapOf("CnetdLockWindowsDialog");
    }

    internal static AFX_MSGMAP* CnetdWindowNameCheck_GetThisMessageMap()
    {
        return MessageMapOf("CnetdWindowNameCheck");
    }

    internal static AFX_MSGMAP* CnetvDataSourcePlugInDlg_GetThisMessageMap()
    {
        return MessageMapOf("CnetvDataSourcePlugInDlg");
    }

    internal static AFX_MSGMAP* CnetvDataWindowPlugInDlg_GetThisMessageMap()
    {
        return MessageMapOf("CnetvDataWindowPlugInDlg");
    }

    internal static AFX_MSGMAP* CnetvSysWindowPlugInDlg_GetThisMessageMap()
    {
        return MessageMapOf("CnetvSysWindowPlugInDlg");
    }

    #region The native classes' run-time classes and message maps
    /// <summary>CafcCompositeCell's run-time class.</summary>
    internal static CRuntimeClass* fel()
    {
        return RuntimeClassOf("CafcCompositeCell");
    }

    /// <summary>CafcCell's run-time class.</summary>
    internal static CRuntimeClass* ffu()
    {
        return RuntimeClassOf("CafcCell");
    }

    /// <summary>CafcObject's run-time class.</summary>
    internal static CRuntimeClass* frt()
    {
        return RuntimeClassOf("CafcObject");
    }

    /// <summary>CcmTestData's run-time class.</summary>
    internal static CRuntimeClass* fsb()
    {
        return RuntimeClassOf("CcmTestData");
    }

    /// <summary>CcvFrame's run-time class.</summary>
    internal static CRuntimeClass* eeq()
    {
        return RuntimeClassOf("CcvFrame");
    }

    /// <summary>CFormView's run-time class.</summary>
    internal static CRuntimeClass* fsk()
    {
        return RuntimeClassOf("CFormView");
    }

    /// <summary>CnetvFormView's run-time class.</summary>
    internal static CRuntimeClass* ebj()
    {
        return RuntimeClassOf("CnetvFormView");
    }

    /// <summary>CnetvModuleSetupView's run-time class.</summary>
    internal static CRuntimeClass* ecs()
    {
        return RuntimeClassOf("CnetvModuleSetupView");
    }

    /// <summary>CMDIChildWnd's run-time class.</summary>
    internal static CRuntimeClass* ftb()
    {
        return RuntimeClassOf("CMDIChildWnd");
    }

    /// <summary>CnetvModuleTriggerView's run-time class.</summary>
    internal static CRuntimeClass* edw()
    {
        return RuntimeClassOf("CnetvModuleTriggerView");
    }

    /// <summary>CcmHardwareSetup's run-time class.</summary>
    internal static CRuntimeClass* dho()
    {
        return RuntimeClassOf("CcmHardwareSetup");
    }

    /// <summary>CcmHardware's run-time class.</summary>
    internal static CRuntimeClass* CcmHardware_GetThisClass()
    {
        return RuntimeClassOf("CcmHardware");
    }

    /// <summary>CnetwSetupFrame's run-time class.</summary>
    internal static CRuntimeClass* CnetwSetupFrame_GetThisClass()
    {
        return RuntimeClassOf("CnetwSetupFrame");
    }

    /// <summary>CnetwSetupView's run-time class.</summary>
    internal static CRuntimeClass* CnetwSetupView_GetThisClass()
    {
        return RuntimeClassOf("CnetwSetupView");
    }

    /// <summary>CnetvFormView's message map.</summary>
    internal static AFX_MSGMAP* ebm()
    {
        return MessageMapOf("CnetvFormView");
    }

    /// <summary>CnetvModuleSetupFrame's message map.</summary>
    internal static AFX_MSGMAP* ecj()
    {
        return MessageMapOf("CnetvModuleSetupFrame");
    }

    /// <summary>CnetvModuleSetupView's message map.</summary>
    internal static AFX_MSGMAP* ecv()
    {
        return MessageMapOf("CnetvModuleSetupView");
    }

    /// <summary>CnetvModuleTriggerFrame's message map.</summary>
    internal static AFX_MSGMAP* edn()
    {
        return MessageMapOf("CnetvModuleTriggerFrame");
    }

    /// <summary>CnetvModuleTriggerView's message map.</summary>
    internal static AFX_MSGMAP* edz()
    {
        return MessageMapOf("CnetvModuleTriggerView");
    }

    /// <summary>CnetvPlugInFrame's message map.</summary>
    internal static AFX_MSGMAP* eet()
    {
        return MessageMapOf("CnetvPlugInFrame");
    }

    /// <summary>CnetvLACompareSetup's message map.</summary>
    internal static AFX_MSGMAP* elz()
    {
        return MessageMapOf("CnetvLACompareSetup");
    }

    /// <summary>CnetvLASetupFrame's message map.</summary>
    internal static AFX_MSGMAP* CnetvLASetupFrame_GetMessageMap()
    {
        return MessageMapOf("CnetvLASetupFrame");
    }

    /// <summary>CnetwSetupView's message map.</summary>
    internal static AFX_MSGMAP* CnetwSetupView_GetMessageMap()
    {
        return MessageMapOf("CnetwSetupView");
    }
    #endregion
}
