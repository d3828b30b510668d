using SQLite;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp6.Models
{
    /// <summary>
    /// A sale. No Table attribute, so SQLite-net names the table Ventas; UUID is given on save.
    /// </summary>
    public class Ventas
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int idCliente { get; set; }

        public DateTime Fecha { get; set; }

        public decimal Total { get; set; }

        public decimal Saldo { get; set; }

        public decimal Abono { get; set; }

        public decimal PagoCon { get; set; }

        public decimal Cambio { get; set; }

        public int VentaNumero { get; set; }

        public string Status { get; set; }  // Finalizada, En Ruta o Cancelada

        public string Observaciones { get; set; }

        public bool Credito { get; set; }

        public bool Saldada { get; set; }

        public int IdVendedor { get; set; }

        public string Serie { get; set; }

        public string UUID { get; set; }

        public bool Corte { get; set; }

        public int? idCorte { get; set; }

        public bool Sincronizado { get; set; }

        [Ignore]
        public string ClienteNombre { get; set; }
    }

    /// <summary>
    /// Keeps a sale and its lines in one object so they travel and are saved together.
    /// </summary>
    public class VentaRequest
    {
        // Clase auxiliar para soportar la transacción agrupada
        public Ventas Venta { get; set; }
        public List<VentasDetalle> Detalles { get; set; }
    }

    /// <summary>
    /// No Table attribute, so SQLite-net names the table VentasDetalle.
    /// </summary>
    public class VentasDetalle : INotifyPropertyChanged
    {
        // Campos privados para guardar los valores y disparar el evento
        private decimal _cantidad;
        private decimal _devolucion;
        private bool _esGranel; // Interruptor visual para modificadores

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int VentasId { get; set; }

        [Indexed]
        public int ProductoId { get; set; }

        /// <summary>
        /// ImporteTotal and CostoTotal have no setters, so their change must be raised from here.
        /// </summary>
        public decimal Cantidad
        {
            get => _cantidad;
            set
            {
                if (_cantidad != value)
                {
                    _cantidad = value;
                    // Notificamos que cambió Cantidad, y por ende cambian los totales financieros
                    OnPropertyChanged(nameof(Cantidad));
                    OnPropertyChanged(nameof(ImporteTotal));
                    OnPropertyChanged(nameof(CostoTotal));
                }
            }
        }

        public string Descripcion { get; set; }

        /// <summary>
        /// Raises no change event, so editing Precio after binding won't refresh ImporteTotal in
        /// the UI.
        /// </summary>
        public decimal Precio { get; set; }

        /// <summary>
        /// Likewise raises nothing, so CostoTotal won't refresh on its own.
        /// </summary>
        public decimal Costo { get; set; }

        /// <summary>
        /// Devolucion is subtracted from Cantidad in both totals, so it also notifies them.
        /// </summary>
        public decimal Devolucion
        {
            get => _devolucion;
            set
            {
                if (_devolucion != value)
                {
                    _devolucion = value;
                    OnPropertyChanged(nameof(Devolucion));
                    OnPropertyChanged(nameof(ImporteTotal));
                    OnPropertyChanged(nameof(CostoTotal));
                }
            }
        }

        /// <summary>
        /// Example: Cantidad 5, Devolucion 2, Precio 10 gives (5 − 2) × 10 = 30.
        /// </summary>
        [Ignore] // Le dice a SQLite "No crees una columna para esto"
        public decimal ImporteTotal => (Cantidad - Devolucion) * Precio; // Las gráficas leen esto

        /// <summary>
        /// Example: same line with Costo 6 gives 3 × 6 = 18, so utility is 12.
        /// </summary>
        [Ignore] // Le dice a SQLite "No crees una columna para esto"
        public decimal CostoTotal => (Cantidad - Devolucion) * Costo; // Para la utilidad

        [Ignore] // Tampoco existe en SQLite. Sirve para saber si aplica precio de modificador
        public bool EsGranel
        {
            get => _esGranel;
            set
            {
                if (_esGranel != value)
                {
                    _esGranel = value;
                    OnPropertyChanged(nameof(EsGranel));
                }
            }
        }

        // -- IMPLEMENTACIÓN DE NOTIFICACIONES DE UI (XAML) --
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
