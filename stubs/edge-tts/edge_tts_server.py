#!/usr/bin/env python3
# Stand-in for the local Edge TTS service that MeldeTro reaches at EdgeTtsOptions.BaseUrl (voice-config.json,
# "EdgeTts:BaseUrl", default http://localhost:5010). Listens on 127.0.0.1 at that port and synthesizes with espeak-ng.
#   GET  /voices              -> [{id, displayName, language, gender, description}]
#   POST /synthesize          {text, voice, rate, pitch} -> audio/wav (rate and pitch are multipliers, 1 = normal)
#   POST /validate/start      starts checking every voice (synthesize a sample, check it holds sound)
#   GET  /validate/progress   {status, message, running, total, processed, valid, current, failed}
#   POST /validate/cancel     stops the check after the voice in progress
# Usage: edge_tts_server.py [path/to/voice-config.json]
import json, os, subprocess, sys, tempfile, threading, wave, array
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

# Edge voice name, locale, gender -> espeak-ng voice
VOICES = [
    ('es-MX-DaliaNeural', 'es-MX', 'Female', 'es-419+f3'), ('es-MX-JorgeNeural', 'es-MX', 'Male', 'es-419+m3'),
    ('es-ES-ElviraNeural', 'es-ES', 'Female', 'es+f3'), ('es-ES-AlvaroNeural', 'es-ES', 'Male', 'es+m3'),
    ('es-AR-ElenaNeural', 'es-AR', 'Female', 'es-419+f2'), ('es-AR-TomasNeural', 'es-AR', 'Male', 'es-419+m2'),
    ('es-CO-SalomeNeural', 'es-CO', 'Female', 'es-419+f4'), ('es-CO-GonzaloNeural', 'es-CO', 'Male', 'es-419+m4'),
    ('en-US-AriaNeural', 'en-US', 'Female', 'en-us+f3'), ('en-US-GuyNeural', 'en-US', 'Male', 'en-us+m3'),
    ('en-GB-SoniaNeural', 'en-GB', 'Female', 'en-gb+f3'), ('en-GB-RyanNeural', 'en-GB', 'Male', 'en-gb+m3'),
    ('pt-BR-FranciscaNeural', 'pt-BR', 'Female', 'pt-br+f3'), ('fr-FR-DeniseNeural', 'fr-FR', 'Female', 'fr-fr+f3'),
]
SAMPLE = 'Hola, esta es una prueba de la voz. El veloz murciélago hindú comía feliz cardillo y kiwi.'

def synthesize(voice, text, rate=1.0, pitch=1.0):
    espeak = next((v[3] for v in VOICES if v[0] == voice), VOICES[0][3])
    fd, path = tempfile.mkstemp(suffix='.wav')
    os.close(fd)
    subprocess.run(['espeak-ng', '-v', espeak, '-s', str(round(175 * rate)), '-p', str(max(0, min(99, round(50 * pitch)))),
                    '-w', path, '--', text], check=True, capture_output=True)
    with open(path, 'rb') as f:
        data = f.read()
    os.remove(path)
    return data

def holds_sound(wav_bytes):
    import io
    with wave.open(io.BytesIO(wav_bytes)) as w:
        samples = array.array('h', w.readframes(w.getnframes()))
    return len(samples) > 0 and max(abs(s) for s in samples) > 1000

class Validation:
    lock = threading.Lock()
    state = {'status': 'idle', 'message': '', 'running': False, 'total': 0, 'processed': 0, 'valid': 0, 'current': '', 'failed': 0}
    cancel = threading.Event()

    @classmethod
    def run(cls):
        for name, *_ in VOICES:
            if cls.cancel.is_set():
                break
            with cls.lock:
                cls.state['current'] = name
            try:
                ok = holds_sound(synthesize(name, SAMPLE))
            except Exception:
                ok = False
            with cls.lock:
                cls.state['processed'] += 1
                cls.state['valid' if ok else 'failed'] += 1
        with cls.lock:
            cancelled = cls.cancel.is_set()
            cls.state.update(running=False, current='', status='cancelled' if cancelled else 'completed',
                             message=f"{cls.state['valid']} de {cls.state['total']} voces validas" + (' (cancelado)' if cancelled else ''))

class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body, content_type='application/json'):
        if content_type == 'application/json':
            body = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def read_body(self):
        if self.headers.get('Transfer-Encoding', '').lower() != 'chunked':
            return self.rfile.read(int(self.headers.get('Content-Length') or 0))
        body = b''
        while True:
            size = int(self.rfile.readline().split(b';')[0], 16)
            body += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return body

    def do_GET(self):
        path = urlparse(self.path).path
        if path == '/voices':
            self.reply(200, [{'id': n, 'displayName': f"{n[6:-6]} ({l})", 'language': l, 'gender': g,
                              'description': f'Edge TTS {n} (espeak-ng {e})'} for n, l, g, e in VOICES])
        elif path == '/validate/progress':
            with Validation.lock:
                self.reply(200, dict(Validation.state))
        else:
            self.reply(404, {'error': 'not found'})

    def do_POST(self):
        path = urlparse(self.path).path
        body = self.read_body()
        if path == '/synthesize':
            request = json.loads(body or b'{}')
            if not (request.get('text') or '').strip():
                return self.reply(400, {'error': 'text is empty'})
            self.reply(200, synthesize(request.get('voice') or '', request['text'], float(request.get('rate') or 1), float(request.get('pitch') or 1)), 'audio/wav')
        elif path == '/validate/start':
            with Validation.lock:
                if Validation.state['running']:
                    return self.reply(409, {'status': 'running', 'message': 'La validacion ya esta en curso'})
                Validation.cancel.clear()
                Validation.state.update(status='running', message='', running=True, total=len(VOICES), processed=0, valid=0, failed=0, current='')
            threading.Thread(target=Validation.run, daemon=True).start()
            self.reply(200, {'status': 'running', 'total': len(VOICES)})
        elif path == '/validate/cancel':
            Validation.cancel.set()
            with Validation.lock:
                self.reply(200, {'status': 'cancelling' if Validation.state['running'] else Validation.state['status']})
        else:
            self.reply(404, {'error': 'not found'})

    def log_message(self, *args):
        pass

def base_url():
    config = sys.argv[1] if len(sys.argv) > 1 else ''
    if config and os.path.exists(config):
        with open(config, encoding='utf-8-sig') as f:
            return json.load(f).get('EdgeTts', {}).get('BaseUrl') or 'http://localhost:5010'
    return 'http://localhost:5010'

if __name__ == '__main__':
    port = urlparse(base_url()).port or 80
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
