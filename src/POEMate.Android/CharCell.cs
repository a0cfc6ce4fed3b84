/*
 * A list cell with one empty context-menu item and a tap handler that does nothing.
 */
using Xamarin.Forms;

namespace POEMate
{
	public class CharCell:ViewCell
	{
		public CharCell()
		{
			
			ContextActions.Add(new MenuItem
			{

			});
		}

		protected override void OnTapped()
		{
		}
	}
}
