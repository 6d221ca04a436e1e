// Stand-in for Voxel Busters Core Library (VoxelBusters.CoreLibrary.Extensions.LitJson): the app imports the namespace but calls nothing in it, so only the mapper's name stands here.
namespace VoxelBusters.CoreLibrary.Extensions.LitJson
{
	public static class JsonMapper
	{
	}
}
