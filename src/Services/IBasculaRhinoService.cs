/*
 * Same members as IBasculaCdcService: start or stop a connection, request weights singly or
 * continuously, and get weights, errors and connection state through events.
 */
namespace MauiApp6.Services;

public interface IBasculaRhinoService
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
