/*
 * Request and response shapes for registering the app. The request carries client, business,
 * email, company key, password and Android id. The response returns a message, company and device
 * ids, a token and six module flags.
 */
namespace MauiApp6.Models
{
    public class RegistroAppRequest
    {
        public string NombreCliente { get; set; }
        public string NombreNegocio { get; set; }
        public string Email { get; set; }
        public string ClaveEmpresa { get; set; }
        public string Password { get; set; }
        public string AndroidId { get; set; }

    }
    public class RegistroAppResponse
    {
        public string Mensaje { get; set; }
        public int IdEmpresa { get; set; }
        public int IdDispositivo { get; set; }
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
