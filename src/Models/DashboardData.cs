using System;
using System.Collections.Generic;

namespace MauiApp6.Models
{
    // Modelo principal que recibe los datos
    public class DashboardData
    {
        // Métricas clave
        public decimal VentaHoy { get; set; }
        public decimal UtilidadHoy { get; set; }
        public int TicketsHoy { get; set; }
        /// <summary>
        /// Zero tickets yields 0 instead of dividing by zero. Example: 1500 sold over 6 tickets
        /// gives 250.
        /// </summary>
        public decimal TicketPromedioHoy => TicketsHoy > 0 ? VentaHoy / TicketsHoy : 0;

        public decimal VentaAyer { get; set; }
        public decimal UtilidadAyer { get; set; }
        public int TicketsAyer { get; set; }
        /// <summary>
        /// Same rule as today: 900 over 0 tickets gives 0.
        /// </summary>
        public decimal TicketPromedioAyer => TicketsAyer > 0 ? VentaAyer / TicketsAyer : 0;

        // Lista para (Eje X = Día, Eje Y = Venta)
        public List<VentaDiaria> VentasUltimos7Dias { get; set; } = new List<VentaDiaria>();

        // Lista para Top 5 Productos
        public List<VentaPorProductoReporte> Top5Productos { get; set; } = new List<VentaPorProductoReporte>();

        // Línea Estrella
        public string LineaEstrella { get; set; } = "Sin Datos";
    }

    // Modelo auxiliar para la gráfica de 7 días
    public class VentaDiaria
    {
        /// <summary>
        /// One point per day; both lists start empty, so bindings never see null unless replaced.
        /// </summary>
        public DateTime Fecha { get; set; }
        public decimal TotalVenta { get; set; }
    }
}
