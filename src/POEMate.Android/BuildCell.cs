/*
 * List cell with a destructive Delete context action that removes its bound BuildInfo from the
 * shared SaveLoadPanel.BuildsInfoSource.
 */
using System.Collections.Generic;

using Xamarin.Forms;
namespace POEMate
{
	public class BuildCell:ViewCell
	{
		public BuildCell()
		{

			var deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
			// Binding "." passes the whole bound BuildInfo, which the Clicked handler casts back.
			deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
			deleteAction.Clicked += (sender, e) => {
				var bi = (BuildInfo)((MenuItem)sender).CommandParameter;
				SaveLoadPanel.BuildsInfoSource.Remove(bi);
			};
			ContextActions.Add(deleteAction);
		}
	}
}
