/*
 * Carries device and company ids, an active flag, a token and the same six module flags as
 * RegistroAppResponse; every flag defaults to false and the token to null.
 */
namespace MauiApp6.Models
{
    public class Validar
    {
        public int IdDispositivo { get; set; }
        public int IdEmpresa { get; set; }
        public bool Activo { get; set; }
        public string Token { get; set; }
        // Los 6 Módulos solicitados
        public bool Clientes { get; set; }
        public bool Credito { get; set; }
        public bool Inventario { get; set; }
        public bool Pedidos { get; set; }
        public bool Vendedores { get; set; }
        public bool PantallaSecundaria { get; set; }
    }
}
