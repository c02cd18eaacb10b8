// Stand-in for the Syncfusion.XForms.Core orientation markup extensions (Syncfusion.Core.XForms):
// OnPlatformOrientationThickness, OnPlatformOrientationDoubleValue and OnPlatformOrientationIntValue,
// with the properties the app's XAML and code set. Each gives the value for the current device
// (Device.RuntimePlatform, Device.Idiom) and orientation, resolved once when the XAML is loaded.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syncfusion.XForms.Core
{
    /// <summary>The value set for each device key; the first key set along a preference list wins.</summary>
    internal sealed class OrientationValues<T>
    {
        private readonly Dictionary<string, T> valores = new Dictionary<string, T>();

        public T Get(string clave) => valores.TryGetValue(clave, out var v) ? v : default(T);

        public void Set(string clave, T valor) => valores[clave] = valor;

        /// <summary>
        /// Picks the value for the running device. Keys tried, most specific first:
        /// {Platform}{Idiom}{Orientation}, {Idiom}{Orientation}, {Idiom}, Default; a tablet or desktop
        /// with nothing of its own falls back to the phone keys.
        /// </summary>
        public T Resolve()
        {
            string plataforma = Device.RuntimePlatform ?? string.Empty;
            string idioma = Device.Idiom == TargetIdiom.Tablet ? "Tablet"
                : Device.Idiom == TargetIdiom.Desktop ? "Desktop" : "Phone";
            string orientacion = EsHorizontal() ? "Landscape" : "Portrait";

            var claves = new List<string>();
            foreach (var id in idioma == "Phone" ? new[] { "Phone" }
                     : idioma == "Tablet" ? new[] { "Tablet", "Phone" } : new[] { "Desktop", "Tablet", "Phone" })
            {
                if (id == "Desktop")
                {
                    claves.Add("Desktop");
                    continue;
                }
                claves.Add(plataforma + id + orientacion);
                claves.Add(id + orientacion);
                claves.Add(id + "Portrait");
            }
            claves.Add("Default");

            foreach (var clave in claves)
            {
                if (valores.TryGetValue(clave, out var v))
                    return v;
            }
            return default(T);
        }

        private static bool EsHorizontal()
        {
            var pagina = Application.Current?.MainPage;
            return pagina != null && pagina.Width > 0 && pagina.Height > 0 && pagina.Width > pagina.Height;
        }
    }

    public class OnPlatformOrientationThickness : IMarkupExtension<Thickness>
    {
        private readonly OrientationValues<Thickness> valores = new OrientationValues<Thickness>();

        public Thickness PhonePortrait { get => valores.Get(nameof(PhonePortrait)); set => valores.Set(nameof(PhonePortrait), value); }
        public Thickness PhoneLandscape { get => valores.Get(nameof(PhoneLandscape)); set => valores.Set(nameof(PhoneLandscape), value); }
        public Thickness TabletPortrait { get => valores.Get(nameof(TabletPortrait)); set => valores.Set(nameof(TabletPortrait), value); }
        public Thickness TabletLandscape { get => valores.Get(nameof(TabletLandscape)); set => valores.Set(nameof(TabletLandscape), value); }
        public Thickness Desktop { get => valores.Get(nameof(Desktop)); set => valores.Set(nameof(Desktop), value); }

        public Thickness ProvideValue(IServiceProvider serviceProvider) => valores.Resolve();

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public class OnPlatformOrientationDoubleValue : IMarkupExtension<double>
    {
        private readonly OrientationValues<double> valores = new OrientationValues<double>();

        public double Default { get => valores.Get(nameof(Default)); set => valores.Set(nameof(Default), value); }
        public double AndroidPhonePortrait { get => valores.Get(nameof(AndroidPhonePortrait)); set => valores.Set(nameof(AndroidPhonePortrait), value); }
        public double AndroidPhoneLandscape { get => valores.Get(nameof(AndroidPhoneLandscape)); set => valores.Set(nameof(AndroidPhoneLandscape), value); }
        public double iOSPhonePortrait { get => valores.Get(nameof(iOSPhonePortrait)); set => valores.Set(nameof(iOSPhonePortrait), value); }
        public double iOSPhoneLandscape { get => valores.Get(nameof(iOSPhoneLandscape)); set => valores.Set(nameof(iOSPhoneLandscape), value); }

        public double ProvideValue(IServiceProvider serviceProvider) => valores.Resolve();

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public class OnPlatformOrientationIntValue : IMarkupExtension<int>
    {
        private readonly OrientationValues<int> valores = new OrientationValues<int>();

        public int PhonePortrait { get => valores.Get(nameof(PhonePortrait)); set => valores.Set(nameof(PhonePortrait), value); }
        public int PhoneLandscape { get => valores.Get(nameof(PhoneLandscape)); set => valores.Set(nameof(PhoneLandscape), value); }
        public int TabletPortrait { get => valores.Get(nameof(TabletPortrait)); set => valores.Set(nameof(TabletPortrait), value); }
        public int TabletLandscape { get => valores.Get(nameof(TabletLandscape)); set => valores.Set(nameof(TabletLandscape), value); }
        public int Desktop { get => valores.Get(nameof(Desktop)); set => valores.Set(nameof(Desktop), value); }

        public int ProvideValue(IServiceProvider serviceProvider) => valores.Resolve();

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
