// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the module and store-extension contracts.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}

	public interface IStoreExtension
	{
	}
}
