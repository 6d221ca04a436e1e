// Stand-in for Voxel Busters Core Library (VoxelBusters.CoreLibrary): the error a native call hands back.
namespace VoxelBusters.CoreLibrary
{
	public class Error
	{
		public Error(string description) { Description = description; }
		public string Description { get; private set; }
	}
}
