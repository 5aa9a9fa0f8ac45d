namespace SoManyMe
{
	/// <summary>
	/// An item kept in a ResourcePool; resourceIndex is its place in the pool's Items, written by
	/// the pool.
	/// </summary>
	public interface ResourcePoolElement
	{
		int resourceIndex { get; set; }
	}
}
