// Stand-ins for the maker's namespaces NPinyin, eroParam and JDBGeneralComm: AMS_Fnbj, AMS_Yw and AMS_Zsk import them but
// use nothing of them. An empty namespace exists only in the assembly that declares it, so it is declared here, beside
// the handlers, rather than in ServerLibs.
namespace NPinyin { }
namespace eroParam { }
namespace JDBGeneralComm { }
