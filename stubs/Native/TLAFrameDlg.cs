// Stands in for the native host application: the frame dialog that checks whether the system may open and runs resource-manager updates.
using System.Windows.Forms;

namespace TLAFrameDlg
{
    internal class TLAFrameDlg
    {
        /// <summary>
        /// Whether the system may open now: not while a resource-manager update runs (OK or Cancel).
        /// </summary>
        public DialogResult CanTLASystemOpen(int programId, string systemFile, bool prompt)
        {
            return new BeltaraVRAPI.CRemoteAPI().BeltaraVIsRMUPdateActive() ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>Runs a resource-manager update of the VXI bus and waits for it to end.</summary>
        public void UpdateVisaRM(int programId, bool showProgress)
        {
            BeltaraVRAPI.CRemoteAPI remoteAPI = new BeltaraVRAPI.CRemoteAPI();
            remoteAPI.BeltaraVStartRmUpdate("vxi");
            while (remoteAPI.BeltaraVIsRMUPdateActive())
                System.Threading.Thread.Sleep(50);
        }
    }
}

internal unsafe partial class Module1
{
    /// <summary>The program id the host registers this application under with the frame dialog.</summary>
    internal static int TlaProgramId;
}
