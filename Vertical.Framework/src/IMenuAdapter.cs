namespace Vertical.Framework
{
	/// <summary>
	///  IMenuAdapter adds extra functionality needed for menus
	/// </summary>
	public interface IMenuAdapter
	{
		/// <summary>
		/// ProcessProvider sets this to true during logoff while menus are built, then sets it back
		/// to false.
		/// </summary>
		bool DisableAllMenuItems
		{
			get;
			set;
		}
	}
}
