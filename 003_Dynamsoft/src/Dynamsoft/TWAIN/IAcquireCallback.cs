using System.Drawing;

namespace Dynamsoft.TWAIN.Interface
{
    /// <summary>What the caller of AcquireImage is told while images come in.</summary>
    public interface IAcquireCallback
    {
        void OnPreAllTransfers();
        /// <summary>False cancels this image and the rest.</summary>
        bool OnPreTransfer();
        /// <summary>False cancels the remaining images.</summary>
        bool OnPostTransfer(Bitmap bit, string strInfo);
        void OnPostAllTransfers();
        void OnSourceUIClose();
        void OnTransferCancelled();
        void OnTransferError();
    }
}
