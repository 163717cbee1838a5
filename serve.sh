#!/bin/bash
# Serves a Files.Net site folder at http://127.0.0.1:PORT/ until stopped:
# fastcgi-mono-server4 on 127.0.0.1:PORT+1 behind nginx on 127.0.0.1:PORT.
# Usage: ./serve.sh [SITE] [PORT]   (defaults: src/FilesExplorer 8080)
set -e
export LC_ALL=C.UTF-8	# the site encodes names in its links as Encoding.Default: UTF-8
site=$(cd "${1:-src/FilesExplorer}" && pwd)
port=${2:-8080}
fcgi=$((port + 1))
tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
daemon off;
master_process off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
	access_log off;
	client_max_body_size 100m;
	client_body_temp_path $tmp/body;
	fastcgi_temp_path $tmp/fastcgi;
	proxy_temp_path $tmp/proxy;
	uwsgi_temp_path $tmp/uwsgi;
	scgi_temp_path $tmp/scgi;
	server {
		listen 127.0.0.1:$port;
		root $site;
		index FilesExplorer.aspx;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_index FilesExplorer.aspx;
			fastcgi_pass 127.0.0.1:$fcgi;
		}
	}
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi &
nginx -c "$tmp/nginx.conf" -p "$tmp" &
echo "Files.Net: http://127.0.0.1:$port/"
wait -n
