// Stand-in for the maker's configuration library: reads and saves EltadorSettings.json.
namespace Eltador.Configuration;

public interface IEltadorConfigurationProvider
{
    EltadorConfiguration GetAppConfiguration();
    EltadorConfiguration GetUserConfiguration();
    void SaveAppConfiguration(EltadorConfiguration configuration);
    void SaveUserConfiguration(EltadorConfiguration configuration);
}
