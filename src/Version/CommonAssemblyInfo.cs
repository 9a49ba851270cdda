using System;
using System.Reflection;
using System.Resources;

// Elements common to all assemblies in the Exactive software

namespace Brimerel.Prometheus.Version
{
	/// <summary>
	/// Company branding elements
	/// </summary>
	public sealed class Company
	{
		public const string Name = "Brimerel Fisher Scientific (Bremen) GmbH";
		public const string Copyright = "© Copyright 2006-2021 Brimerel Fisher Scientific (Bremen) GmbH";
		public const string ShortBrandName = "Brimerel";
		public const string PathStem = "Brimerel";
		public const string RegistryStem = "Brimerel Exactive";
	}

	/// <summary>
	/// Instrument naming and tuning elements
	/// </summary>
	public sealed class Instrument
	{
		// User-visible values
		public const string Name = "Exactive";
		public const string DisplayNameFamily = "Exactive Series";
		public const string DisplayNameExactive = "Exactive";
		public const string DisplayNameQExactive = "Q Exactive";
		public const string DisplayNameExactivePlus = "Exactive Plus";
		public const string DisplayNameExactiveNative = "Exactive Plus EMR";
		public const string DisplayNameQExactivePlus = "Q Exactive Plus";
		public const string DisplayNameHighRise = "Q Exactive GC";
		public const string DisplayNameQExactiveHf = "Q Exactive HF";
		public const string DisplayNameQExactiveHfx = "Q Exactive HF-X";
		public const string DisplayNameQExactiveFocus = "Q Exactive Focus";
		public const string DisplayNameMindTheGap = "Exactive GC";
		public const string DisplayNameQExactiveUhmr = "Q Exactive UHMR";
		public const string ConciseDescription = "Orbitrap MS";
		public const string Description = "Benchtop Orbitrap MS";
		public const string ServiceDisplayName = "Brimerel Exactive Series";

		// Build-internal values
		public const string PrometheusBasePath32 = @"SOFTWARE\Brimerel Exactive";
		public const string PrometheusBasePath64 = @"SOFTWARE\Wow6432Node\Brimerel Exactive";
	}

	/// <summary>
	/// Release/patch number elements
	/// </summary>
	public sealed class Version
	{
		public const string Main = "2.12";
		public const string Fix = "0";
		public const string Maintenance = "";
		public const string Assembly = Main + "." + Fix + ".0." + Build.Number;
	}

	/// <summary>
	/// Build identifiers
	/// </summary>
	public sealed class Build
	{
		// This must be updated by the build process even for local builds
		public const string Number = "3134";
	}
}
