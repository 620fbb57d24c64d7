// Stand-in for the scheduling API server and the chat service: builds the stub server and runs it (--urls sets the address).
SymeRia.Server.StubServer.Build(args).Run();
