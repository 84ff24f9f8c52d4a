{
  "SERVICE": true,
  "GAMECODE": "WIA",
  "NOTICEURL": "http://127.0.0.1:12500/notice/index.html",
  "WBMURL": "http://127.0.0.1:12500/Data/",
  "URL": "http://127.0.0.1:12500/patch/",
  "URL2": "http://127.0.0.1:12500/patch/",
  "T3HASH": "SAMPLE-T3HASH",
  "PACKAGEUSE": true,
  "PATCHLIST": ["2", "3"],
  "PATCHERVERSION": "1.04",
  "VERSION": 3
}
