/*
 * The main menu page of the app. OnAppearing shows the logo and title, decides from saved
 * preferences which menu buttons and which bottom section are visible, and then forces
 * OnSizeAllocated to run. OnSizeAllocated collects the visible buttons in a fixed order and places
 * them in MenuGrid: two columns in landscape and a single column in portrait, with the header,
 * logo and footer sizes changed to match. Each menu handler pushes a page onto the navigation
 * stack. Informes and Configuracion first pass through ValidarAccesoAdminAsync. The footer taps
 * open external links through Launcher and show any failure in an alert.
 */
using CommunityToolkit.Maui.Views;
namespace MauiApp6
{
    public partial class MainPage : ContentPage
    {
        int count = 0;

        public MainPage()
        {
            InitializeComponent();
            // The bar is hidden only for this page, while the menu handlers still use
            // Navigation.PushAsync to open other pages.
            NavigationPage.SetHasNavigationBar(this, false);
            //aqui se ajusta el encabezado para que no exceda el area de operacion en los telefonos que tiene botones abajo
            AndroidInsetsHelper.AjustarPadding(this);

        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // CargarLogoEnPantalla is async void and is not awaited. The title and the button
            // visibility below are set while the logo may still be loading from the database.
            CargarLogoEnPantalla();
            // If no TicketTitulo preference has been saved, the built-in default title is shown.
            LblTitulo.Text = Preferences.Default.Get("TicketTitulo", "RenreRo App");

            // Todos los botones de navegación son visibles sin requerir empresa vinculada en la nube
            btnInformes.IsVisible = true;
            btnConfiguracion.IsVisible = true;

            // The Clientes preference defaults to false, so the clients button stays hidden until
            // that preference is saved as true.
            bool esVista = Preferences.Default.Get("Clientes", false);
            btnClientes.IsVisible = esVista;

            // Asegurar que IA está oculto en el menú principal
            btnIA.IsVisible = false;

            // Verificar si es la empresa demo (por nombre o ID de empresa 46) para mostrar/ocultar el Portal Web y secciones inferiores
            int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
            // Trim and ToUpper make the match ignore case and surrounding spaces, so " fruteria "
            // counts as the demo company.
            string nombreEmpresa = Preferences.Default.Get("EMPRESA", "").Trim().ToUpper();
            // mnuPortalWeb repeats this same demo test, so both places must be changed together.
            bool esDemo = idEmpresa == 46 || nombreEmpresa == "FRUTERIA";
            
            // Only one of the two bottom grids is visible at a time, chosen by the same flag that
            // controls the portal button.
            btnPortalWeb.IsVisible = esDemo;
            GridInferiorDemo.IsVisible = esDemo;
            GridInferiorNoDemo.IsVisible = !esDemo;
            // The menu is laid out again for the buttons now shown, also when the size is unchanged.
            if (Width > 0 && Height > 0) OnSizeAllocated(Width, Height);
        }

        /// <summary>
        /// Picks the logo in this order: logoMain.png in the app data folder, then the LogoPequeño
        /// bytes of the first company record, then the bundled logocirculo.png. Any exception also
        /// falls back to the bundled image.
        /// </summary>
        private async void CargarLogoEnPantalla()
        {
            try
            {
                string appDataPath = FileSystem.Current.AppDataDirectory;
                string logoPath = Path.Combine(appDataPath, "logoMain.png");

                if (File.Exists(logoPath))
                {
                    imgLogo.Source = ImageSource.FromFile(logoPath);
                }
                else
                {
                    var empresas = await App.Database.GetDatosEmpresaAsync();
                    // The null-conditional handles a null list, and FirstOrDefault returns null
                    // for an empty list, so both cases reach the bundled-image branch.
                    var miEmpresa = empresas?.FirstOrDefault();

                    if (miEmpresa?.LogoPequeño != null && miEmpresa.LogoPequeño.Length > 0)
                    {
                        // The factory builds a new MemoryStream over the same byte array each time
                        // the image is read, so the source can be loaded more than once.
                        imgLogo.Source = ImageSource.FromStream(() => new MemoryStream(miEmpresa.LogoPequeño));
                    }
                    else
                    {
                        imgLogo.Source = "logocirculo.png";
                    }
                }
            }
            catch (Exception)
            {
                imgLogo.Source = "logocirculo.png";
            }
        }

        /// <summary>
        /// Sets the logo from the first company record only when it has non-empty LogoPequeño
        /// bytes. Otherwise the current image is left unchanged, with no fallback.
        /// </summary>
        private async Task CargarDatosEmpresa()
        {
            var empresas = await App.Database.GetDatosEmpresaAsync();
            var miEmpresa = empresas.FirstOrDefault();

            if (miEmpresa != null && miEmpresa.LogoPequeño != null && miEmpresa.LogoPequeño.Length > 0)
            {
                imgLogo.Source = ImageSource.FromStream(() => new MemoryStream(miEmpresa.LogoPequeño));
            }
        }

        /// <summary>
        /// Runs on every size change and is also called directly from OnAppearing, because button
        /// visibility can change without any change in size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width > 0 && height > 0)
            {
                if (MenuGrid != null)
                {
                    // The order of this list is the order on screen. Hidden buttons are left out,
                    // so the grid has no empty cells between visible buttons.
                    List<View> visibleButtons = new List<View>();
                    if (btnVentas.IsVisible) visibleButtons.Add(btnVentas);
                    if (btnInventario.IsVisible) visibleButtons.Add(btnInventario);
                    if (btnClientes.IsVisible) visibleButtons.Add(btnClientes);
                    if (btnCortes.IsVisible) visibleButtons.Add(btnCortes);
                    if (btnInformes.IsVisible) visibleButtons.Add(btnInformes);
                    if (btnSincronizar.IsVisible) visibleButtons.Add(btnSincronizar);
                    if (btnConfiguracion.IsVisible) visibleButtons.Add(btnConfiguracion);
                    if (btnIA.IsVisible) visibleButtons.Add(btnIA);
                    if (btnPortalWeb.IsVisible) visibleButtons.Add(btnPortalWeb);

                    // Width greater than height is treated as landscape; a square size takes the
                    // portrait branch.
                    if (width > height)
                    {
                        // Giving the second column a star width opens it, so the buttons can use
                        // two columns.
                        ColumnaDerecha.Width = GridLength.Star;
                        // HORIZONTAL: Ajustamos el padding inferior y reducimos el margen negativo
                        HeaderContainer.Padding = new Thickness(20, 10, 20, 45);
                        HeaderContainer.Margin = new Thickness(0, 0, 0, -30);

                        // Reducimos ligeramente el avatar en horizontal
                        LogoContainer.WidthRequest = 90;
                        LogoContainer.HeightRequest = 90;

                        // Reducimos el margen superior del footer en horizontal
                        FooterContainer.Margin = new Thickness(0, 0, 0, 5);

                        // Button i goes to row i/2 and column i%2. With 7 visible buttons the rows
                        // are 0,0,1,1,2,2,3 and the columns are 0,1,0,1,0,1,0, so the seventh
                        // button sits alone on the left of row 3.
                        for (int i = 0; i < visibleButtons.Count; i++)
                        {

                            Grid.SetRow(visibleButtons[i], i / 2);

                            Grid.SetColumn(visibleButtons[i], i % 2);
                        }
                    }
                    else
                    {
                        // The second column collapses to zero width, so every button is moved back
                        // to column 0 below and none is left in the hidden column.
                        ColumnaDerecha.Width = new GridLength(0);
                        // VERTICAL: Restauramos el padding grande y el margen negativo original
                        HeaderContainer.Padding = new Thickness(20, 40, 20, 70);
                        HeaderContainer.Margin = new Thickness(0, 0, 0, -50);

                        // Restauramos el tamaño de avatar original
                        LogoContainer.WidthRequest = 150;
                        LogoContainer.HeightRequest = 150;

                        // Restauramos el margen superior del footer original
                        FooterContainer.Margin = new Thickness(0, 10, 0, 20);


                        for (int i = 0; i < visibleButtons.Count; i++)
                        {
                            // Each visible button gets its own row: with 7 buttons they fill rows
                            // 0 to 6.
                            Grid.SetRow(visibleButtons[i], i);
                            Grid.SetColumn(visibleButtons[i], 0);
                        }
                    }
                }
            }
        }

        private async void mnuVentas(object sender, EventArgs e)
        {



            // The value defaults to "Horizontal" when unset. Any other saved value, even one that
            // differs only in case, opens ConsultarVentasPage.
            string modoVentas = Preferences.Default.Get("OrientacionVenta", "Horizontal");


            if (modoVentas == "Horizontal")
            {

                // VentasPage comes from the service container rather than from new, so the
                // container supplies its constructor dependencies.
                var ventasPage = this.Handler?.MauiContext.Services.GetService<VentasPage>();
                await Navigation.PushAsync(ventasPage);
            }
            else
            {

                await Navigation.PushAsync(new ConsultarVentasPage());
            }
        }

        private async void mnuCatalogo(object sender, EventArgs e)
        {


            await Navigation.PushAsync(new ProductosPage());
 
        }

        /// <summary>
        /// Returns true at once for users who are not limited. For limited users it shows the
        /// password popup and grants access only when the popup returns the boolean true; a null or
        /// false result denies access.
        /// </summary>
        private async Task<bool> ValidarAccesoAdminAsync()
        {
            if (App.EsUsuarioLimitado())
            {
                var popup = new PasswordAdminPopup();
                var result = await this.ShowPopupAsync(popup);
                return result is bool success && success;
            }
            return true;
        }

        private async void mnuCortes(object sender, EventArgs e)
        {



            await Navigation.PushAsync(new CortesPage());

        }

        private async void mnuInformes(object sender, EventArgs e)
        {
            // The Activado check runs before the admin password, so inactive users get the notice
            // without being asked for a password.
            bool flag = Preferences.Default.Get("Activado", false);
            if (!flag)
            {
                await DisplayAlert("Aviso", "Esta sección esta disponible para usuarios activos", "OK");
                return;
            }

            bool accesoPermitido = await ValidarAccesoAdminAsync();
            if (!accesoPermitido)
            {
                return;
            }

            // This is reached only when the user is active and, for limited users, the popup has
            // been passed.
            await Navigation.PushAsync(new MauiApp6.Pages.Informes.InformesPage());

        }

        private async void mnuSincronizar(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new SincronizacionPage());
         

        }

        private async void mnuConfiguracion(object sender, EventArgs e)
        {
            // As in mnuInformes, a denied or dismissed popup just returns and no page is opened.
            bool accesoPermitido = await ValidarAccesoAdminAsync();
            if (!accesoPermitido)
            {
                return;
            }

            // Resolvemos la vista del constructor de Configuracion inyectado
            var config = this.Handler?.MauiContext.Services.GetService<ConfiguracionPage>();
            await Navigation.PushAsync(config);
           
        }

        private async void mnuClientes(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new ClientesPage());
           
        }


        private async void mnuRegistro(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new MauiApp6.Pages.Configuracion.VincularPage(null, false));

        }


        private async void mnuIA(object sender, EventArgs e)
        {
            // OnAppearing always hides btnIA, so this handler runs only if that visibility is
            // changed somewhere else.
            await Navigation.PushAsync(new MauiApp6.Pages.IA.ChatIAPage());
        }

        private async void mnuPortalWeb(object sender, EventArgs e)
        {
            // Exceptions from the alerts or from Launcher end up in the catch below, which shows
            // the message in an error alert.
            try
            {
                // Datos de la empresa configurada para decidir si se abre el portal de demostración
                int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
                string empresa = Preferences.Default.Get("EMPRESA", "").Trim().ToUpper();
                bool esDemo = idEmpresa == 46 || empresa == "FRUTERIA";

                // Demo users get a message and a link with fixed demo login details. Everyone else
                // gets a link built from the saved company name.
                if (esDemo)
                {
                    string mensajeDemo = "Accede al portal administrativo en la web para consultar reportes, inventario, cortes y ventas en tiempo real.\n\n• Usuario: FRUTERIA\n• Contraseña: DEMO_PASSWORD\n\n¿Deseas abrir el navegador web ahora?";

                    bool confirmarDemo = await DisplayAlert("Portal Web (Demo)", mensajeDemo, "Abrir Portal Web", "Cancelar");
                    if (confirmarDemo)
                    {
                        string urlDemo = "https://portal-web.example/login?u=FRUTERIA&p=DEMO_PASSWORD";

                        await Launcher.Default.OpenAsync(urlDemo);
                    }
                }
                else
                {
                    string mensaje = "Accede a tu portal administrativo web para consultar reportes, inventarios y ventas en tiempo real.\n\n¿Deseas abrir el navegador web ahora?";

                    bool confirmar = await DisplayAlert("Portal Web RenreRo", mensaje, "Abrir Portal Web", "Cancelar");
                    if (confirmar)
                    {
                        // The company name is already trimmed and upper-cased, and
                        // EscapeDataString makes it safe for the query string: "MI TIENDA" becomes
                        // "MI%20TIENDA". An empty name opens the portal's base address instead.
                        string url = string.IsNullOrEmpty(empresa)
                            ? "https://portal-web.example/"
                            : "https://portal-web.example/login?u=" + Uri.EscapeDataString(empresa);

                        await Launcher.Default.OpenAsync(url);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo abrir el navegador: " + ex.Message, "OK");
            }
        }

        private async void OnHelpWhatsAppTapped(object sender, EventArgs e)
        {
            try
            {
                bool confirmar = await DisplayAlert("Contacto por WhatsApp", "¿Deseas abrir WhatsApp para comunicarte directamente con soporte?", "Aceptar", "Cancelar");
                if (confirmar)
                {
                    string telefono = "520000000000";
                    // The prefilled message is escaped so that its spaces and commas survive in
                    // the query string.
                    string texto = Uri.EscapeDataString("Hola, soy usuario de RenreRo App y me gustaría obtener ayuda con la aplicación.");
                    // Builds a wa.me link from the support number and the message, which opens a
                    // chat with that text already filled in.
                    string url = "https://wa.me/" + telefono + "?text=" + texto;

                    await Launcher.Default.OpenAsync(url);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo abrir WhatsApp: " + ex.Message, "OK");
            }
        }

        private async void OnTutorialTapped(object sender, EventArgs e)
        {
            try
            {
                // Unlike the portal and WhatsApp handlers, the tutorial link opens without asking
                // for confirmation first.
                string url = "https://tutoriales.example/app/";

                await Launcher.Default.OpenAsync(url);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo abrir el navegador: " + ex.Message, "OK");
            }
        }
    }
}
