/*
 * Tracks in-app purchases. A fixed product list is built, and each product's purchased state comes
 * from an application property holding the product id encrypted with the device UDID from the
 * platform IInAppPurchase service. Buying and restoring go to that service, and SetPurchased
 * writes the marker that IsPurchased checks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Security.Cryptography;

namespace POEMate
{
	public static class InAppPurchaseManager
	{
		public static Dictionary<string, InAppProductInfo> InitProductList()
		{
			Dictionary<string, InAppProductInfo> ret = new Dictionary<string, InAppProductInfo>();


			InAppProductInfo info = new InAppProductInfo();
			info.Name = "Supporter Pack";
			info.Desciption = "Include: Save/Load Builds, Life/Mana/ES Summary, Pseudo Totals, Radius Jewels";
			info.Price = "$2.99";
			ret.Add("POEMateSupporterPack", info);

			// The flag ends false if any product is unpurchased, and only then are store prices
			// refreshed.
			bool needupdateprice = true;
			foreach(string key in ret.Keys)
			{
				ret[key].IsPurchased = IsPurchased(key);
				if(!ret[key].IsPurchased)
				{
					needupdateprice = false;
				}
			}

			if(!needupdateprice)
			{
				DependencyService.Get<IInAppPurchase>().UpdatePrices();
			}

			return ret;
		}

		public static void Buy(string Product)
		{
			DependencyService.Get<IInAppPurchase>().Purchase(Product);
		}
			
		public static void Restore(string Product)
		{
			DependencyService.Get<IInAppPurchase>().Restore(Product);
		}

		public static bool IsPurchased(string Product)
		{
			if (!Application.Current.Properties.ContainsKey(Product))
			{
				return false;
			}

			string encrypted_UDID = Application.Current.Properties[Product].ToString ();
			string UDID = DependencyService.Get<IInAppPurchase>().GetUDID();

			// A marker counts only when decrypting it with this device's UDID yields the product
			// id itself.
			return Crypto.Decrypt(encrypted_UDID, UDID) == Product;
		}

		public static void SetPurchased(string Product)
		{
			String UDID = DependencyService.Get<IInAppPurchase>().GetUDID();
			string encrypted_UDID = Crypto.Encrypt(Product, UDID);

			Application.Current.Properties[Product]=encrypted_UDID;
			// The save is not awaited, so it finishes in the background.
			Application.Current.SavePropertiesAsync();

			bool exist = Application.Current.Properties.ContainsKey(Product);
		}
	}


	[PropertyChanged.AddINotifyPropertyChangedInterface]
	public class InAppProductInfo
	{
		public InAppProductInfo(){
		}

		public string Name{ get; set; }
		public string Desciption{ get; set; }
		public string DetailDesciption{ get; set; }
		public string Price{ get; set; }
		public bool IsPurchased{ get; set; }
	}

}
