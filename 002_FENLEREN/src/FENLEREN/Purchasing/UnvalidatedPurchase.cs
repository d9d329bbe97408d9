/*
 * Tracks one receipt while it passes through the validators, recording the name of each validator
 * that has accepted it. The handler compares the number of recorded passes with its validator
 * count to decide when validation is complete.
 */
using System.Collections.Generic;
using System.Linq;

namespace FENLEREN.Purchasing
{
	public class UnvalidatedPurchase
	{
		private ProductMetadata m_Product;
		private string m_Receipt;

		private List<string> m_ValidationsPassed = new List<string>();

		public UnvalidatedPurchase(ProductMetadata product, string receipt)
		{
			m_Product = product;
			m_Receipt = receipt;
		}

		public void PassedValidation(string validationType)
		{
			m_ValidationsPassed.Add(validationType);
		}

		public string[] GetValidationsPassed()
		{
			// Returns a copy, so callers cannot change the recorded list.
			return m_ValidationsPassed.ToArray();
		}

		public override string ToString()
		{
			var returnVal = m_Product.product_id + ", receipt: " + m_Receipt;
			for (var i = 0; i < m_ValidationsPassed.Count; i++)
			{
				returnVal = returnVal + ", " + m_ValidationsPassed[i];
			}

			return returnVal;
		}
	}
}
