// Stand-in for the font service and its image CDN: the start.
FontService.FontServiceApp.Create(args).Run();
