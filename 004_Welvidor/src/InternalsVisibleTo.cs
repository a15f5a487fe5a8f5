// The tests reach the internal QMD-to-family classes (CQmd2013ToRfa and its solids).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Welvidor.Tests")]
