#pragma warning disable 1591

using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

[assembly: AssemblyTitle("NwbcUrlHandler")]
[assembly: AssemblyVersion("8104.2607.6068.11593")]
[assembly: NeutralResourcesLanguage("en")]
[assembly: InternalsVisibleTo("com.sap.nw.nwbc.schegpbn.ut,PublicKey=" +
  "002400000480000094000000060200000024000052534131000400000100010065FE35A854C79D" +
  "7A9F7144499FF0245C3E3A5AC7418F364D07BD90C835E042ED6EF9CA7865196731C47E1921CAF9B" +
  "8FB9884C4F5108CA8AA909B90C8E73C816CF4599A67FC7D41769049E1A4BC8A1A46DCD49B8F8DE" +
  "49431160302C96ED11BBEC1E2F1295EBACEB8BADA2B6A308A431B042B9D98E8E46DF374D55D7E9" +
  "97E271")]

[assembly: AssemblyPatchLevelAttribute("11593")]
