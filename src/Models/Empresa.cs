using SQLite;

namespace MauiApp6.Models
{
    /// <summary>
    /// Without a Table attribute SQLite-net names the table Empresa; IdEmpresa is not
    /// autoincremented, so the caller must supply it.
    /// </summary>
    public class Empresa  
    {
        // La clave primaria para que SQLite sepa que es el ID único
        [PrimaryKey]
        public int IdEmpresa { get; set; }

        // Columnas exclusivas para el logotipo del negocio
        public byte[] LogoGrande { get; set; }  // Para mostrar en la pagina
        public byte[] LogoPequeño { get; set; }  // Para mostrar en el Avatar
        public byte[] LogoTicket { get; set; }  // Para mostrar en los tickets e informes

        // Correo Electronico
        public string Correo { get; set; }

        // El texto puro del nombre
        public string NombreEmpresa { get; set; } = string.Empty;
        // Control de estado
        public bool Status { get; set; } = true;
    }
}
