// Stand-in for the Application Insights ingestion service: accepts the SDK's POSTs (gzip or not)
// on 127.0.0.1 and prints each telemetry item, one JSON line each.
const http = require('http');
const zlib = require('zlib');

const port = Number(process.argv[2] || 38577);
http.createServer((req, res) => {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    let body = Buffer.concat(chunks);
    if (req.headers['content-encoding'] === 'gzip') body = zlib.gunzipSync(body);
    const items = body.toString('utf8').split('\n').filter((l) => l.trim());
    items.forEach((item) => console.log(item));
    res.writeHead(200, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify({ itemsReceived: items.length, itemsAccepted: items.length, errors: [] }));
  });
}).listen(port, '127.0.0.1');
