/*
 * One row per IdInventario, since it is the key, with a date.
 */
using System;
using SQLite;

namespace MauiApp6.Models
{
    public class ProductoEliminado
    {
        [PrimaryKey]
        public int IdInventario { get; set; }

        public DateTime FechaEliminacion { get; set; }
    }
}
