/*
 * Models skill and support gems for data binding. Each Gem stores Name, Level, Quality and Active,
 * and computes every other value on read from the static POEGem.Gems table keyed by Name: bonus
 * text, mana cost and colours. Setters raise PropertyChanged for the stored property and for each
 * computed property that depends on it, so bound views refresh even though computed values are
 * never stored. Computed properties carry JsonIgnore, so serialised gems hold only stored values
 * and computed ones come back from the table. SupportGem adds a percentage multiplier, and
 * SkillGem adds cast speed and an attack flag taken from POEGem data.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;

namespace POEMate
{
	[AddINotifyPropertyChangedInterface]
	public class Gem:INotifyPropertyChanged
	{
		public Gem()
		{
			Name = "None";
			Level = 20;
			Quality = 20;
		}

		/// <summary>
		/// Copies only the name and colour from the POEGem. Level and quality start at 20 and the
		/// gem starts inactive.
		/// </summary>
		public Gem( POEGem gem )
		{
			Name = gem.Name;
			Level = 20;
			Quality = 20;
			Color = gem.Color;
			Active = false;
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		string _sName;
		public string Name {
			get { return _sName; }
			set 
			{
				// The equality check stops repeated assignments from raising events. A new name
				// changes every table lookup, so all name-dependent properties are announced.
				if( _sName != value )
				{
					_sName = value;
					this.OnPropertyChanged( nameof( QualityBonuses ) );
					this.OnPropertyChanged( nameof( LevelBonuses ) );
					this.OnPropertyChanged( nameof( Mana ) );
					this.OnPropertyChanged( nameof( HasManaCost ) );
					this.OnPropertyChanged( nameof( ManaCost ) );
					this.OnPropertyChanged( nameof( Name ) );
				}
			}
		}

		int _iLevel;
		public int Level {
			get { return _iLevel; }
			set 
			{
				if( _iLevel != value )
				{
					_iLevel = value;
					// None of these read Quality, so only the level-dependent values are
					// announced.
					this.OnPropertyChanged( nameof( LevelBonuses ) );
					this.OnPropertyChanged( nameof( Mana ) );
					this.OnPropertyChanged( nameof( HasManaCost ) );
					this.OnPropertyChanged( nameof( ManaCost ) );
					this.OnPropertyChanged( nameof( Level ) );
				}
			}
		}

		int _iQuality;
		public int Quality {
			get { return _iQuality; }
			set 
			{
				if( _iQuality != value )
				{
					_iQuality = value;
					this.OnPropertyChanged( nameof( QualityBonuses ) );
					this.OnPropertyChanged( nameof( Quality ) );
				}
			}
		}

		bool _bActive;
		public bool Active {
			get { return _bActive;}
			set 
			{ 
				if( _bActive != value )
				{
					_bActive = value;
					this.OnPropertyChanged( nameof( BackgroundColor ) );
					this.OnPropertyChanged( nameof( Active ) );
				}
			}
		}

		[JsonIgnore]
		public string[] QualityBonuses
		{
			get 
			{
				CultureInfo Usculture = CultureInfo.CreateSpecificCulture("en-US");
				List<string> bonuses = new List<string>();
				// ParseAttribute gives each quality line a text (Item1) and a number (Item2). The
				// ^X^ placeholder becomes that number times Quality, in en-US format, so 0.5 at
				// quality 20 becomes 10.
				foreach (var line in POEGem.Gems[Name].Qt)
				{
					Tuple<string, double> attribute = SkillTree.ParseAttribute(line, true);
	
					bonuses.Add(attribute.Item1.Replace("^X^", Convert.ToString(attribute.Item2 * Quality, Usculture)));
				}
				return bonuses.ToArray();
			}
		}


		[JsonIgnore]
		public string[] LevelBonuses
		{
			get 
			{
				CultureInfo Usculture = CultureInfo.CreateSpecificCulture("en-US");
				List<string> levels = new List<string>();
				// i advances once per Attr line, so the k-th line takes the k-th X value of the
				// chosen level row.
				int i = 0;

				if(POEGem.Gems[Name].Attr != null)
				{
					foreach(string line in POEGem.Gems[Name].Attr)
					{
						// Levels are 1-based while rows are 0-based. Levels past the table use the
						// last row, so Level 25 with 21 rows reads row 20.
						int adjustedlevel = Level - 1;
						if(adjustedlevel >= POEGem.Gems[Name].Level.Length)
						{
							adjustedlevel = POEGem.Gems[Name].Level.Length - 1;
						}
						levels.Add(line.Replace("#X", Convert.ToString(POEGem.Gems[Name].Level[adjustedlevel].X[i++], Usculture)));
					}
				}
				return levels.ToArray();
			}
		}

		[JsonIgnore]
		public Xamarin.Forms.Color BackgroundColor
		{
			get 
			{ 
				if(Active)
				{
					return Xamarin.Forms.Color.FromHex("#353F46");
				}
				else
				{
					return Xamarin.Forms.Color.FromHex("#232D34");
				}
			}
		}

		[JsonIgnore]
		public bool HasManaCost
		{
			get 
			{ 
				return Mana > 0;
			}
		}


		[JsonIgnore]
		public string ManaCost
		{
			get 
			{ 
				// A zero or negative cost shows as an empty string rather than 0.
				if(Mana <= 0)
				{
					return "";
				}
				else
				{
					return Mana.ToString();
				}
			}
		}
			
		[JsonIgnore]
		public int Mana
		{
			get 
			{
				// These guards return 0 before any table lookup. Within range, levels past the
				// table clamp to the last row, so Level 22 with 20 rows reads row 19.
				if(Name == "None") return 0;
				if(Level < 1 || Level > 30) return 0;

				return POEGem.Gems[Name].Level[Math.Min(Level, POEGem.Gems[Name].Level.Length) - 1].MC; 
			}
		}

		/// <summary>
		/// Holds a one-letter colour code. As a plain field, it raises no change notification.
		/// </summary>
		public string Color = "";

		[JsonIgnore]
		public Xamarin.Forms.Color GemColor
		{
			get 
			{ 
				// Any code other than G, B or R, including the empty default, keeps the neutral
				// colour set here.
				Xamarin.Forms.Color col = Xamarin.Forms.Color.FromHex("#ABB0B6");

				switch(Color)
				{
					case "G":
						col = Xamarin.Forms.Color.FromHex("#52A85C");
						break;
					case "B":
						col = Xamarin.Forms.Color.FromHex("#0066CC");
						break;
					case "R":
						col = Xamarin.Forms.Color.FromHex("#CC3F3F");
						break;
				}
					
				return col;
			}
		}
	}


	public class SupportGem:Gem
	{
		
		/// <summary>
		/// The Level setter does not call this, so callers run it after a level change. Level is
		/// clamped to the gem's table length first, and for the two named gems the clamped level
		/// indexes BloodMagicLevels directly (31 entries, indices 0 to 30).
		/// </summary>
		public void OnLevelChanged()
		{
			Level = Math.Min(Level, POEGem.Gems[Name].Level.Length);

			if(Name == "Blood Magic" || Name == "Sanguimancy")
			{
				Multiplier = BloodMagicLevels[Level];
			}
		}

		double _dMultiplier;
		public double Multiplier { 
			get { return _dMultiplier; }
			set 
			{
				if( _dMultiplier != value )
				{
					_dMultiplier = value;
					this.OnPropertyChanged( nameof( GemMultiplier ) );
					this.OnPropertyChanged( nameof( Multiplier ) );
				}
			}
		}

		[JsonIgnore]
		public string GemMultiplier
		{ 
			get
			{
				// Formats with the current culture and appends a percent sign, so 100 becomes
				// 100%.
				return Multiplier.ToString()+"%";
			}
		}


		public SupportGem()
		{
			Multiplier = 100;
		}

		/// <summary>
		/// The parameters shadow the properties, hence this. The base constructor's level and
		/// quality of 20 are overwritten here.
		/// </summary>
		public SupportGem( POEGem gem, int Level, int Quality ) : base( gem )
		{
			Multiplier = 100;
			this.Level = Level;
			this.Quality = Quality;
		}


		[JsonIgnore]
		static readonly double[] BloodMagicLevels = {100,245,242,239,237,234,232,229,226,224,221,218,216,213,211,208,205,203,200,197,196,193,190,187,184,181,178,175,172,169,166};

	}


	public class SkillGem:Gem
	{
		public SkillGem()
		{
			CastSpeed = 0.0;
			IsAttack = false;
		}

		public SkillGem( POEGem gem, int Level = 20, int Quality  = 20 ) : base( gem )
		{
			CastSpeed = gem.CT;
			// Needs an exact, case-sensitive Attack entry in the gem's tag list.
			IsAttack = ( System.Linq.Enumerable.Contains( gem.Tags, "Attack" ) );
			this.Level = Level;
			this.Quality = Quality;
		}

		double _dCastSpeed;
		public double CastSpeed {
			get 
			{ 
				return _dCastSpeed;
			}
			set 
			{
				if( _dCastSpeed != value )
				{
					_dCastSpeed = value;
					this.OnPropertyChanged( nameof( CastSpeed ) );
				}
			}
		}

		bool _bIsAttack;
		public bool IsAttack { 
			get 
			{ 
				return _bIsAttack;
			}
			set 
			{
				if( _bIsAttack != value )
				{
					_bIsAttack = value;
					this.OnPropertyChanged( nameof( IsAttack ) );
				}
			}
		}
	}

}
