/*
 * Stand-in for the online quiz exchange that ValbeVel swaps games through, which is not reachable
 * from here: run it on this machine and point the app at it with QUIZ_EXCHANGE_URL.
 *
 *     dotnet run --project stubs/QuizExchangeServer -- --urls http://127.0.0.1:5080
 */
ValbeVel.QuizExchange.Server.ExchangeServer.Build(args).Run();
