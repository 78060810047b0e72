// Small working replacement for the shop's backend (see ServerApp). Listens where --urls says
// (the README's start: http://127.0.0.1:5080).
var app = Server.ServerApp.Build(args);
app.Run();
