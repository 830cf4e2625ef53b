namespace MediaDownloader.Application { }
