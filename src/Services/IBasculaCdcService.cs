/*
 * Scale contract: start a connection, request one weight or continuous reads, and receive weights,
 * errors and connection changes as events.
 */
namespace MauiApp6.Services;

public interface IBasculaCdcService
{
    event EventHandler<double>? OnPesoRecibido;
    event EventHandler<string>? OnError;
    event EventHandler<bool>? OnConexionCambiada;

    void IniciarConexion();
    void SolicitarPeso();
    void IniciarLecturaContinua();
    void DetenerLecturaContinua();
    void DetenerConexion();
}
