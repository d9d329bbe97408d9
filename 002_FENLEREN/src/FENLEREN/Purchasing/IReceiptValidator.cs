using System;

namespace FENLEREN.Purchasing
{
	/// <summary>
	/// A caller that waits only for the callback never gets an answer for receipts whose status
	/// can't be determined, so it must read the return value too.
	/// </summary>
	public interface IReceiptValidator
	{ 
		/*
		 * Receipt validation has three possible outcomes:
		 * Receipt was valid, meaning validator subscribed to the callback will get called and that status will be returned by this method.
		 * Receipt was invalid, meaning validator subscribed to the callback will get called and that status will be returned by this method.
		 * Status can't be determined, in which case the method will immediately return defaultReturnValue. The related callback will never be invoked.
		 */

		bool Validate(ProductMetadata product, string receipt, bool defaultReturnValue, Action<bool> callback);
	}

}
