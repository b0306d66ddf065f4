/*
 * Defines a help attribute that attaches a fixed two-language warning, in English and Czech, to a
 * property. The warning says a group's state can change while an action runs, so a group should
 * condition either the whole action or at most one of its commands.
 */
using System;
using Solvario;

namespace Level {
  public partial class C7 {
    public class GroupOutputWarningAttribute: HelpAttribute {
      public GroupOutputWarningAttribute()
        : base("Warning: The state of the group can change during action execution. Be cautious when using the group for multiple commands in one action. Use such group either for whole action (and no command in that action) or for one command in same action at most. Use \"Run Action Command\" in jump mode instead of multiple commands with same group.",
               "Varování: Stav skupiny se může změnit během vykonávání akce. Dbejte zvýšené opatrnosti při podmiňování více příkazů stejné akce. Skupinu používejte buď pro celou akci (a žádný příkaz té akce) nebo pro nejvýše jeden příkaz stejné akce. Použijte příkaz \"Spusť akci\" v režimu skok místo podmínění řady příkazů jedné akce.") { }
    }
  }
}
