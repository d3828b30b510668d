/*
 * Application root that holds a lazily created shared database service, chooses the start page
 * from stored preferences, and can wipe local data. The constructor reads the stored company id
 * and the profiles flag. No company leads to a welcome page; with a company set, profiles enabled
 * lead to user selection and otherwise to the main page. ResetApplicationAsync resets or deletes
 * the database, deletes app data files, clears preferences and then quits.
 */
using MauiApp6.Services;
using System;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Maui.Storage;

namespace MauiApp6
{
    public partial class App : Application
    {
        private static DatabaseService? database;

        public static DatabaseService Database
        {
            get
            {
                // The service is created on first access, and a reset that nulls the field makes
                // the next access build a fresh one.
                if (database == null)
                {
                    database = new DatabaseService();
                }
                return database;
            }
        }

        /// <summary>
        /// Verifica si el usuario actual es de perfil LIMITADO.
        /// </summary>
        public static bool EsUsuarioLimitado()
        {
            bool habilitado = Preferences.Default.Get("HabilitarUsuariosPerfiles", false);
            // With profiles disabled nobody counts as limited, whatever profile value is still
            // stored.
            if (!habilitado) return false;

            // 0=Administrador, 1=Operador, 2=Limitado
            int perfil = Preferences.Default.Get("UsuarioLogeado_Perfil", 0);
            return perfil == 2;
        }

        public App()
        {
            InitializeComponent();

            // FORZAR MODO CLARO SIEMPRE (Ignora el modo oscuro del celular)
            UserAppTheme = AppTheme.Light;
            
            int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);

            // An id of zero or less, including a key that was never stored, means no company is
            // configured.
            if (idEmpresa > 0)
            {
                bool habilitarPerfiles = Preferences.Default.Get("HabilitarUsuariosPerfiles", false);

                if (habilitarPerfiles)
                {
                    // Si est谩n habilitados, mostramos login de usuarios
                    MainPage = new NavigationPage(new SeleccionUsuarioPage());
                }
                else
                {
                    MainPage = new NavigationPage(new MainPage());
                }
            }
            else
            {
                MainPage = new NavigationPage(new WelcomePage());
            }
        }

        public static async Task ResetApplicationAsync()
        {
            // A live service resets its own database; without one, the database file and its
            // journal, shared-memory and write-ahead companions are deleted directly, with errors
            // ignored.
            if (database != null)
            {
                await database.ResetDatabaseAsync();
                database = null;
            }
            else
            {
                try 
                {
                    var dbPath = Path.Combine(FileSystem.AppDataDirectory, "RenreRo.db3");
                    var extensions = new[] { "", "-journal", "-shm", "-wal" };
                    foreach(var ext in extensions) 
                    {
                         var path = dbPath + ext; 
                         if (File.Exists(path)) File.Delete(path);
                    }
                }
                catch {}
            }

            try 
            {
                var dataPath = FileSystem.AppDataDirectory;
                var directoryInfo = new DirectoryInfo(dataPath);
                
                // Only top-level files are deleted and subfolders stay; each failure is swallowed
                // so one locked file does not stop the rest.
                foreach (var file in directoryInfo.GetFiles())
                {
                    try { file.Delete(); } catch {}
                }
            }
            catch {}

            Preferences.Default.Clear();

            // Waits one second before quitting the application.
            await Task.Delay(1000);
            if (Application.Current != null)
            {
                 Application.Current.Quit();
            }
        }
    }
}
