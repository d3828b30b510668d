/*
 * Wraps an inner Entry in a reusable view that forwards its events, exposes bindable properties,
 * and offers a button that opens an on-screen keyboard popup. The "LectorConectado" preference
 * drives whether that keyboard button state is set and whether the Android soft keyboard is
 * suppressed on focus. Because the Android EditText only exists once InnerEntry has a handler, the
 * keyboard state is re-applied at construction, on load of both views, on focus and on handler
 * change. A string returned by the popup is written to Text and raises Completed.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using MauiApp6.Models;
using System;

namespace MauiApp6.Controls
{
    public partial class EntryConTeclado : ContentView
    {
        public EntryConTeclado()
        {
            InitializeComponent();

            // Eventos del InnerEntry
            InnerEntry.Completed += (s, e) => Completed?.Invoke(this, e);
            // Re-reading the preference on every focus means a reader connected or disconnected
            // after load takes effect the next time the field is focused.
            InnerEntry.Focused += (s, e) =>
            {
                ActualizarEstadoTeclado();
                EntryFocused?.Invoke(this, e);
            };
            // Forwarded with this as sender, so subscribers see the wrapper rather than
            // InnerEntry.
            InnerEntry.TextChanged += (s, e) => TextChanged?.Invoke(this, e);

            // Actualizar cuando la vista esté lista
            InnerEntry.Loaded += (s, e) =>
            {
                ActualizarEstadoTeclado();
            };

            // También actualizar cuando el ContentView se cargue
            this.Loaded += (s, e) =>
            {
                ActualizarEstadoTeclado();
            };

            // Desactivar el teclado virtual de Android inmediatamente
            ActualizarEstadoTecladoAndroid();

            // También observar cuando cambia el handler (cuando se crea)
            InnerEntry.HandlerChanged += (s, e) =>
            {
                // The call just above does nothing while InnerEntry has no handler, so the flag is
                // applied here once the platform EditText is created.
                ActualizarEstadoTecladoAndroid();
            };

            // Actualizar estado antes de mostrar (en caso de que BA ya esté conectado)
            ActualizarEstadoTeclado();
        }

        /// <summary>
        /// BotonVisible is set first, but its change callback fires only when the value differs, so
        /// the Android flag is also applied directly; when connected, an already open keyboard is
        /// then hidden as well.
        /// </summary>
        public void ActualizarEstadoTeclado()
        {
            // Actualizar visibilidad del botón INMEDIATAMENTE (sin esperar handler)
            bool lectorConectado = Preferences.Default.Get("LectorConectado", false);

            // Actualizar el estado del botón primero (esto es rápido y debe hacerse siempre)
            BotonVisible = lectorConectado;

            // Actualizar el estado del teclado virtual de Android si el handler está listo
            ActualizarEstadoTecladoAndroid();

            // Si el lector está conectado, SIEMPRE desactivar el teclado inmediatamente
            if (lectorConectado)
            {
                DesactivarTecladoVirtual();
            }
        }

        private void ActualizarEstadoTecladoAndroid()
        {
            // No-op until a handler exists and its platform view is an EditText; sets the flag
            // both ways, so a disconnected reader restores the soft keyboard on focus.
            if (InnerEntry.Handler?.PlatformView is Android.Widget.EditText androidEntry)
            {
                // Cargar estado desde Preferences
                bool lectorConectado = Preferences.Default.Get("LectorConectado", false);

                // Si el lector está conectado, prevenir que el teclado se muestre automáticamente
                androidEntry.ShowSoftInputOnFocus = !lectorConectado;
            }
        }

        /// <summary>
        /// Unlike ActualizarEstadoTecladoAndroid, this ignores the preference: it always blocks the
        /// keyboard on focus and then asks the input method service to hide any visible one.
        /// </summary>
        private void DesactivarTecladoVirtual()
        {
            if (InnerEntry.Handler?.PlatformView is Android.Widget.EditText androidEntry)
            {
                // Prevenir que el teclado se muestre automáticamente
                androidEntry.ShowSoftInputOnFocus = false;

                // Intentar ocultar el teclado si está visible
                var inputMethodManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                // If the EditText is not yet attached to a window, the token of whatever view the
                // current activity has focused is used instead.
                var windowToken = androidEntry.WindowToken ?? activity?.CurrentFocus?.WindowToken;

                // With no service or no token, hiding is skipped and only the ShowSoftInputOnFocus
                // change takes effect.
                if (inputMethodManager != null && windowToken != null)
                {
                    inputMethodManager.HideSoftInputFromWindow(windowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }
            }
        }

        // Eventos
        public event EventHandler Completed;
        /// <summary>
        /// Raised with the wrapper as sender; Completed is raised both from InnerEntry and after a
        /// popup returns text.
        /// </summary>
        public event EventHandler<FocusEventArgs> EntryFocused;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        // ✅ Métodos
        public void Focus()
        {
            // Focus is given first and hiding follows, so a keyboard shown by the focus change is
            // dismissed when the reader is connected.
            InnerEntry.Focus();

            bool lectorConectado = Preferences.Default.Get("LectorConectado", false);
            if (lectorConectado)
            {
                DesactivarTecladoVirtual();
            }
        }

        public void SelectAllText()
        {
            // Selects from the start over the whole text, e.g. "1234" gives cursor 0 and length 4;
            // null Text gives an empty selection.
            InnerEntry.CursorPosition = 0;
            InnerEntry.SelectionLength = InnerEntry.Text?.Length ?? 0;
        }

        // ✅ Propiedades bindables públicas
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryConTeclado), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// Two-way by default, so text set from the popup flows back to a bound source.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryConTeclado), string.Empty);
        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(EntryConTeclado), ReturnType.Default);
        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(EntryConTeclado), TextAlignment.Start);
        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Microsoft.Maui.Graphics.Color), typeof(EntryConTeclado), Colors.Black);
        public Microsoft.Maui.Graphics.Color TextColor
        {
            get => (Microsoft.Maui.Graphics.Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(EntryConTeclado), FontAttributes.None);
        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryConTeclado), Keyboard.Default);
        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        // =========================================================
        // NUEVAS PROPIEDADES CUSTOM
        // =========================================================

        public static readonly BindableProperty TipoProperty =
           BindableProperty.Create(nameof(Tipo), typeof(MauiApp6.Models.TipoTeclado), typeof(EntryConTeclado), MauiApp6.Models.TipoTeclado.Texto);

        /// <summary>
        /// Picks the popup in OnBtnTecladoClicked: Numerico opens the numeric keypad, any other
        /// value opens the QWERTY one.
        /// </summary>
        public MauiApp6.Models.TipoTeclado Tipo
        {
            get => (MauiApp6.Models.TipoTeclado)GetValue(TipoProperty);
            set => SetValue(TipoProperty, value);
        }

        public static readonly BindableProperty PrefixProperty =
            BindableProperty.Create(nameof(Prefix), typeof(string), typeof(EntryConTeclado), string.Empty, propertyChanged: OnPrefixChanged);

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }

        /// <summary>
        /// Copies the prefix to PrefixLabel and hides the label when the new value is null or
        /// empty.
        /// </summary>
        private static void OnPrefixChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EntryConTeclado control)
            {
                control.PrefixLabel.Text = newValue as string;
                control.PrefixLabel.IsVisible = !string.IsNullOrEmpty(newValue as string);
            }
        }

        public static readonly BindableProperty BotonVisibleProperty =
            BindableProperty.Create(nameof(BotonVisible), typeof(bool), typeof(EntryConTeclado), false, propertyChanged: OnBotonVisibleChanged);

        /// <summary>
        /// Set from the preference in ActualizarEstadoTeclado; true means the reader is connected,
        /// and its change callback turns the Android soft keyboard off on focus.
        /// </summary>
        public bool BotonVisible
        {
            get => (bool)GetValue(BotonVisibleProperty);
            set => SetValue(BotonVisibleProperty, value);
        }

        private static void OnBotonVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Runs only when the value changes and does nothing before InnerEntry has a handler;
            // the handler and load paths cover that case.
            if (bindable is EntryConTeclado control && newValue is bool visible)
            {
                if (control.InnerEntry?.Handler?.PlatformView is Android.Widget.EditText androidEntry)
                {
                    // Prevenir que el teclado se muestre si el BA está conectado
                    androidEntry.ShowSoftInputOnFocus = !visible;
                }
            }
        }

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryConTeclado), false);

        /// <summary>
        /// Passed to whichever popup is opened.
        /// </summary>
        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        // =========================================================
        // HANDLERS Y LOGICA
        // =========================================================

        private async void OnBtnTecladoClicked(object sender, EventArgs e)
        {
            // A second tap while a popup is open finds the button disabled and is ignored.
            if (BtnTeclado == null || !BtnTeclado.IsEnabled) return;

            BtnTeclado.IsEnabled = false; // Prevent multiple clicks

            try
            {
                // Determinar qué popup mostrar
                CommunityToolkit.Maui.Views.Popup popup;

                // Text is passed in as the popup's starting value.
                if (Tipo == MauiApp6.Models.TipoTeclado.Numerico)
                {
                    popup = new MauiApp6.Popups.PaginaTecladoNumerico(Text, IsPassword);
                }
                else // Texto
                {
                    popup = new MauiApp6.Popups.PaginaTecladoQWERTY(Text, IsPassword);
                }

                // Without a main page no popup is shown and Text stays unchanged; the finally
                // block still re-enables the button.
                var page = Application.Current?.MainPage;
                if (page != null)
                {
                    // Awaits until the popup closes; its result is only used if it is a string.
                    var result = await page.ShowPopupAsync(popup);

                    // Si devolvió algo (String), actualizar
                    if (result is string nuevoValor)
                    {
                        // A null or non-string result, such as a dismissed popup, leaves Text
                        // unchanged and does not raise Completed.
                        Text = nuevoValor;
                        // Disparar Completed
                        Completed?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                // Runs even if building or showing the popup throws, so the button cannot stay
                // disabled.
                if (BtnTeclado != null) BtnTeclado.IsEnabled = true;
            }
        }
    }
}
