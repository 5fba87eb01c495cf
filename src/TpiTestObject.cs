using System;
using System.IO;

[System.Runtime.Remoting.Contexts.Synchronization]
class TpiTestObject : IDisposable, ICloneable
{
    protected Stream m_pOut;
    protected TextWriter m_pSyncStreamWriter;
    protected Type m_pTargetType;
    protected int m_Test;
    private bool m_IsClonedStreamRef=false;

  #region Constructors

	public TpiTestObject(Stream pOut, Type pTarget, int test)
	{
        m_pOut = null;
        m_pSyncStreamWriter = null;
        m_pTargetType = null;
        m_Test = -1;
        // Fields are reset first so OutputStream finds no earlier writer to flush and close.
        OutputStream(pOut);
        TargetType(pTarget);
        TestIndex(test);
    }
	public TpiTestObject(Stream pOut, Type pTarget)
	{
        m_pOut = null;
        m_pSyncStreamWriter = null;
        m_pTargetType = null;
        m_Test = -1;
        OutputStream(pOut);
        TargetType(pTarget);
        TestIndex(-1);
    }
	/// <summary>
	/// Leaves no writer, so every reporting method throws until OutputStream is given a writable
	/// stream.
	/// </summary>
	public TpiTestObject()
	{
        m_pOut = null;
        m_pSyncStreamWriter = null;
        m_pTargetType = null;
        m_Test = -1;
   }
    void Cleanup()
    {
        OutputStream(null);
        TargetType(null);
    }
    void DisposeManaged()
    {
        Cleanup();
    }

    #endregion
	
	~TpiTestObject() {
        // The writer and its stream may be finalized already: the writer is dropped, not flushed.
        m_pSyncStreamWriter = null;
        Cleanup();
    }

    /// <summary>
    /// ICloneble Support
    /// </summary>
    public virtual object  Clone()
    {
        TpiTestObject pClone = new TpiTestObject();
        pClone.m_pOut = m_pOut;
        pClone.m_pSyncStreamWriter = m_pSyncStreamWriter;
        pClone.m_pTargetType = m_pTargetType;
        pClone.m_Test = m_Test;
        // The clone shares the writer, so this flag keeps the clone's Dispose and finalizer from
        // closing it; only the object that created the writer closes it.
        pClone.m_IsClonedStreamRef = true;
        return pClone;
    }


    /// <summary>
    /// store output stream so we can properly dispose of it at object destruction.
    /// log messages will go here.
    /// </summary>
    public void OutputStream(Stream pOut) {
        System.IO.StreamWriter pStreamWriter;
        if (m_pSyncStreamWriter != null)
        {
            // Closing a StreamWriter also closes the stream under it, so a clone only drops its
            // reference.
            if (!m_IsClonedStreamRef) {
                m_pSyncStreamWriter.Flush();
                m_pSyncStreamWriter.Close();
            }
            m_pSyncStreamWriter=null;
        	
        }
        // The old stream is dropped even when the new one is null or not writable, which leaves no
        // writer.
        m_pOut=null;
        if ((pOut != null) && (pOut.CanWrite))
        {
            m_pOut=pOut;
            pStreamWriter = new StreamWriter(pOut);
            if (pStreamWriter != null) {
                // The synchronized wrapper serializes the writes of this object and its clones.
                m_pSyncStreamWriter = TextWriter.Synchronized(pStreamWriter);
            }
            // A clone given its own stream becomes the owner of the new writer.
            m_IsClonedStreamRef = false;
        }
    }
    /// <summary>
    /// return the type of the class we are testing.
    /// </summary>
    public Type TargetType() {
        return(m_pTargetType);
    }
    /// <summary>
    /// set the type of the class we are testing.
    /// </summary>
    public void TargetType(Type pTarget) {
        m_pTargetType = pTarget;
    }
    /// <summary>
    /// Returns the current Test index. Can be -1 if not specified.
    /// pass this along to report pass() and fail().
    /// </summary>
    public int TestIndex() {
        return(m_Test);
    }
    /// <summary>
    /// Set the test index, in case this is being used in some kind of test loop
    /// </summary>
    public void TestIndex(int test) {
        m_Test = test;
    }

    // Helper reporting functions
    // Report the test passed/failed message.
    public void Passed(object pTestedObject, string pExpectedResult, string pActualResult) {
        if ((m_pSyncStreamWriter != null) && (pTestedObject != null) && (pExpectedResult != null) && (pActualResult != null)) {
            int TestIndex = m_Test;
            m_pSyncStreamWriter.Write("Passed: {0} Test {1}: ", pTestedObject.ToString(), TestIndex.ToString());
            m_pSyncStreamWriter.WriteLine("Expected: {0} Actual: {1}", pExpectedResult, pActualResult);
        } else {
            // Nothing is written when the writer or any argument is missing.
            throw new ArgumentNullException("Missing parameter or stream.");
        }
    }
    public void Failed(object pTestedObject, string pExpectedResult, string pActualResult) {
        if ((m_pSyncStreamWriter != null) && (pTestedObject != null) && (pExpectedResult != null) && (pActualResult != null)) {
            int TestIndex = m_Test;
            m_pSyncStreamWriter.Write("FAILED: {0} Test {1}: ", pTestedObject.ToString(), TestIndex.ToString());
            m_pSyncStreamWriter.WriteLine("Expected: {0} Actual: {1}", pExpectedResult, pActualResult);
        } else {
            throw new ArgumentNullException("Missing parameter or stream.");
        }
    }
    public void Message(string pMessage) {
        // The field is read once, so the null check and the write use the same writer.
        TextWriter pStreamWriter = m_pSyncStreamWriter;
        if (pStreamWriter != null && pMessage != null) {
            pStreamWriter.WriteLine(pMessage);
        } else {
            throw new ArgumentNullException("Missing parameter or stream.");
        }
    }
    public void Message(object pTestedObject, string pMessage) {
        if ((m_pSyncStreamWriter != null) && (pTestedObject != null) && (pMessage != null)) {
            m_pSyncStreamWriter.WriteLine("MESSAGE: {0}: {1}", pTestedObject.ToString(), pMessage);
        } else {
            throw new ArgumentNullException("Missing parameter or stream.");
        }
    }

    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            this.DisposeManaged();
        }
        else {
            this.Cleanup();
        }
    }
    public void Dispose() {
        // Both dispose paths run Cleanup; the test index is kept.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
