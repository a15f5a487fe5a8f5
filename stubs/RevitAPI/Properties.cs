// The stand-in's host example builds its demo project with the stand-in's own constructors.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RevitHost")]
