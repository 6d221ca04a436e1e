// Stand-in for Voxel Busters Essential Kit (VoxelBusters.EssentialKit, native share sheet): the result a share sheet hands back; the app opens no sheet itself.
namespace VoxelBusters.EssentialKit
{
	public enum ShareSheetResultCode
	{
		Cancelled,
		Done
	}

	public class ShareSheetResult
	{
		public ShareSheetResult(ShareSheetResultCode resultCode) { ResultCode = resultCode; }
		public ShareSheetResultCode ResultCode { get; private set; }
	}
}
