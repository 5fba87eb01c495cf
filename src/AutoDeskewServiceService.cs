using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.Common;

internal partial class AutoDeskewServiceService : TpiProxyCell, IBusDeskewServiceService
{
    #region Constructor / Destructor

    #endregion // Constructor / Destructor

    #region Class Data

    ArrayList m_bdsList;

    OrphanDisposer m_orphanDisposer;

    bool m_addedDefaultService;

    #endregion // Class Data

    #region Class Methods

    #region Public Members

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                // clean up
                this.CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }

    /// <summary>
    /// Returns the number of registered IBusDeskewService
    /// </summary>
    public virtual long NumberOfServices
    {
        get
        {
            // value to return
            long retVal = 0;
            try
            {
                // validate container
                this.ValidateList();

                // return number of instances
                retVal = m_bdsList.Count;
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return retVal;
        }
    }

    /// <summary>
    /// Creates another bus deskew service
    /// </summary>
    /// <returns>a new instance of an IBusDeskewService</returns>
    public virtual IBusDeskewService CreateService()
    {
        // value to return
        IBusDeskewService idService = null;

        try
        {
            // make sure default service is in list (only once)
            this.AddDefaultService();

            // create handle for new IBusDeskewService instance
            ValueType bdsHandle = BusDeskewServiceHandleFactory.NextHandle();
            // Both null checks turn a failed step into an exception, which LogException rethrows;
            // a failure leaves this method by exception instead of returning null.
            if (bdsHandle == null)
            {
                throw new Exception("BusDeskewServiceService: could not get new BusDeskewService handle.");
            }

            // create new AutoDeskewService instance
            idService = new AutoDeskewService(bdsHandle);
            if (idService == null)
            {
                throw new Exception("BusDeskewServiceService: could not create a new IBusDeskewService instance.");
            }

            // add to collection
            this.AddService(idService, bdsHandle);
        }
        catch (Exception ex)
        {
            // LogException here rethrows the original exception, so callers see the failure.
            this.LogException(ex);
        }

        return idService;
    }

    // notified by old service
	public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
	{
		// not needed here
	}

	#endregion // Public Members

	#region Protected Members

    public virtual void CleanUp()
    {
        // invalidate
        SetIsValid(false);

        // dispose of orphans
        if (m_orphanDisposer != null)
        {
            m_orphanDisposer.Dispose();
            m_orphanDisposer = null;
        }
    }

    public virtual event EventHandler Defaulted;

    protected void AddDefaultService()
    {
        // The flag is set only after a successful add, so a failed attempt is tried again on the
        // next CreateService.
        if (!m_addedDefaultService)
        {
            try
            {
                // validate container
                if (m_bdsList == null)
                {
                    throw new Exception("BusDeskewServiceService: IBusDeskewService list is null!.");
                }

                // get default IBusDeskewService
                IBusDeskewService defService = (IBusDeskewService)GetPlugInManager().GetService(typeof(IBusDeskewService));
                if (defService == null)
                {
                    throw new Exception("BusDeskewServiceService: could not find default IBusDeskewService instance.");
                }

                // A default service whose handle is null is rejected before it is stored.
                ValueType bdsHandle = (ValueType)defService.BDSHandle;
                if (bdsHandle == null)
                {
                    throw new Exception("BusDeskewServiceService: could not find default IBusDeskewService instance handle.");
                }

                // add it to container
                AddService(defService, bdsHandle);

                // mark as added
                m_addedDefaultService = true;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }
    }

    #endregion // Protected Members

    #region Private Members

    protected void AddService(IBusDeskewService service, ValueType bdsHandle)
    {
        try
        {
            // validate parameters
            if (service == null)
            {
                throw new ArgumentNullException("BusDeskewServiceService: tried to add a null service object");
            }

            // validate container
            this.ValidateList();

            // create instance of BusDeskewServiceItem
            BusDeskewServiceItem bsdi = new BusDeskewServiceItem(bdsHandle, service);
            if (bsdi == null)
            {
                throw new Exception("BusDeskewServiceService: could not create a new instance of AutoDeskewService.");
            }

            // add it to container
            m_bdsList.Add(bsdi);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    protected PlugInManager GetPlugInManager()
    {
        return NetRoot.PlugInManagerObject;
    }

    protected void ValidateList()
    {
        ArrayList list = m_bdsList;
        if (list == null)
        {
            // programmer error - m_bdsList should be instantiated, even when there are no instances of IBusDeskewService
            throw new Exception("BusDeskewServiceService: BusDeskewService list is null!");
        }

        // make sure there is at least one item in list
        // programmer error - as soon as default IBusDeskewService gets added, then m_bdsList shouldn't be empty.
        if (m_addedDefaultService && list.Count < 1)
        {
            throw new Exception("BusDeskewServiceService: BusDeskewService list must have at least one entry!");
        }
    }

    protected void LogException(object exception)
    {
        // Despite the name, this logs nothing; it rethrows the exception it is given.
        throw (Exception)exception;
    }

    #endregion // Private Members

    #endregion // Class Methods
}
