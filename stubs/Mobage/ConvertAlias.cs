// Stand-in support for the Mobage platform SDK: settles the clash of its Convert class with System.Convert. The game
// files BridaFenLogin.cs and BridaFenSocial.cs import both System and Mobage and call System.Convert unqualified, which
// is ambiguous (CS0104) beside Mobage.Convert; this alias beats both imports. Compiled into the game project, not into
// Stubs.
global using Convert = System.Convert;
