/*
 * List cell that resizes when tapped: 130 high while its bound Aura is Active, otherwise 40.
 */
using Xamarin.Forms;

namespace POEMate
{
	public class AuraCell:ViewCell
	{
		public AuraCell()
		{
			ContextActions.Add(new MenuItem
			{
			});
		}
		protected override void OnTapped()
		{
			if(((Aura)BindingContext).Active)
				Height = 130;
			else
				Height = 40;
		}
	}
}
