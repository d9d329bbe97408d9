// Stands in for I2 Localization (I2.Loc): LocalizationManager over a term table. Terms come from a plain
// language source, Resources/I2Languages.json ({"English": {"term": "text", ...}, ...}), if one ships;
// a term with no translation comes back as the term itself. The chosen language is kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string ParamName);
	}

	public static class LocalizationManager
	{
		const string LanguagePref = "I2.Loc.CurrentLanguage";

		/// <summary>Language name to its term table, in the source's order.</summary>
		static Dictionary<string, Dictionary<string, string>> s_Sources;
		static List<string> s_Languages;
		static string s_CurrentLanguage;

		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		internal static readonly List<Localize> s_Localizers = new List<Localize>();

		static void _Load()
		{
			if (s_Sources != null) return;
			s_Sources = new Dictionary<string, Dictionary<string, string>>();
			s_Languages = new List<string>();
			var source = Resources.Load<TextAsset>("I2Languages");
			if (source != null)
			{
				foreach (var language in JObject.Parse(source.text).Properties())
				{
					s_Languages.Add(language.Name);
					s_Sources[language.Name] = language.Value.ToObject<Dictionary<string, string>>();
				}
			}
			string saved = PlayerPrefs.GetString(LanguagePref, "");
			// With no source there is one language, English, with no terms.
			s_CurrentLanguage = s_Languages.Contains(saved) ? saved : s_Languages.Count > 0 ? s_Languages[0] : "English";
			if (s_Languages.Count == 0) s_Languages.Add(s_CurrentLanguage);
		}

		public static string CurrentLanguage
		{
			get { _Load(); return s_CurrentLanguage; }
			set
			{
				_Load();
				if (string.IsNullOrEmpty(value) || value == s_CurrentLanguage) return;
				s_CurrentLanguage = value;
				PlayerPrefs.SetString(LanguagePref, value);
				LocalizeAll(true);
			}
		}

		/// <summary>The culture name of the current language ("English" gives "en", "German" "de").</summary>
		public static string CurrentLanguageCode
		{
			get
			{
				string language = CurrentLanguage;
				foreach (var types in new[] { CultureTypes.NeutralCultures, CultureTypes.SpecificCultures })
					foreach (var culture in CultureInfo.GetCultures(types))
						if (string.Equals(culture.EnglishName, language, StringComparison.OrdinalIgnoreCase)
							|| string.Equals(culture.NativeName, language, StringComparison.OrdinalIgnoreCase))
							return culture.Name;
				return language;
			}
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			_Load();
			return new List<string>(s_Languages);
		}

		public static List<string> GetTermsList()
		{
			_Load();
			return s_Sources.Values.SelectMany(terms => terms.Keys).Distinct().ToList();
		}

		public static string GetTermTranslation(string Term)
		{
			string translation;
			TryGetTranslation(Term, out translation);
			return translation;
		}

		/// <summary>False when the current language has no text for the term; Translation is then the term.</summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0,
			bool ignoreRTLnumbers = true, bool applyParameters = false)
		{
			_Load();
			Dictionary<string, string> terms;
			if (Term != null && s_Sources.TryGetValue(CurrentLanguage, out terms) && terms.TryGetValue(Term, out Translation) && Translation != null)
			{
				if (applyParameters) Translation = ApplyParameters(Translation);
				return true;
			}
			Translation = Term;
			return false;
		}

		/// <summary>Replaces each {[NAME]} with the first value a registered parameter manager gives for NAME.</summary>
		internal static string ApplyParameters(string translation)
		{
			return Regex.Replace(translation, @"\{\[(.*?)\]\}", match =>
			{
				foreach (var manager in ParamManagers)
				{
					string value = manager.GetParameterValue(match.Groups[1].Value);
					if (value != null) return value;
				}
				return match.Value;
			});
		}

		/// <summary>Sets the text of every enabled Localize component again.</summary>
		public static void LocalizeAll(bool Force = false)
		{
			foreach (var localize in s_Localizers.ToArray())
				localize.OnLocalize();
		}
	}
}
