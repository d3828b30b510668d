using SQLite;

namespace MauiApp6.Models
{
    /// <summary>
    /// Server ids are positive, ids of products made on the device negative, so the key is not
    /// autoincremented. IdLinea -1 is "Sin linea".
    /// </summary>
    public class Producto
    {
        [PrimaryKey]
        public int IdInventario { get; set; }

        [Indexed]
        public string Codigo { get; set; }

        public string Descripcion { get; set; }

        public int IdLinea { get; set; }

        public int Orden { get; set; }

        public decimal Costo { get; set; }

        public decimal Precio1 { get; set; }

        public decimal Precio2 { get; set; }

        public decimal Precio3 { get; set; }

        public decimal Precio4 { get; set; }

        public decimal Existencia { get; set; }

        public bool esGranel { get; set; }

        public bool Status { get; set; }

        public int? IdImagen { get; set; }

        public bool Sincronizado { get; set; }

        [Ignore]
        public ImageSource ImgSource { get; set; }

        // ProductosPage's item template binds these on the product
        [Ignore]
        public bool IsSwipeEnabled { get; set; } = true;

        [Ignore]
        public bool IsCostoVisible { get; set; } = true;
    }
}
