// Stand-in for the SYDALOR ASMX service: entry point of the console program.
TorvaRen.SYDALOR.Api.Servidor.Crear(args).Run();
