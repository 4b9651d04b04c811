namespace SeeYouStructure.Vm2
{
	/// <summary>
	/// Стирающей линией является -> Белая с закольцованными концами
	/// круглый конец будет давать конец слежения +
	/// плоский конец будет отдавать начало слежения +
	/// </summary>
	public class EditedPolygon
	{
		/// <summary>
		/// Позволяет определить начало слежения и конец слежения
		/// </summary>
		public IsoData[] Data;

		/// <summary>
		/// These public fields start as null or zero, and nothing here keeps them consistent with
		/// each other.
		/// </summary>
		public VM2Item Item;

		/// <summary>
		/// Тип
		/// </summary>
		public PaintItems Type;

		/// <summary>
		/// Номер контура по списку контуров с самого начала 
		/// START
		/// </summary>
		public int StartIndexOfData;
	}
}
