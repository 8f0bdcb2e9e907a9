#!/bin/sh
# Web host of the site (002), in place of the Windows web server: nginx on 127.0.0.1:10008 passes
# every request by FastCGI to fastcgi-mono-server4, which serves <install folder>/Web.
#   web.sh start [install folder]   serves the site; stays in the foreground while it is served
#   web.sh stop  [install folder]
# The install folder defaults to the folder of this script when it holds Web/ (the copy the build
# puts there), else to install/ beside it. nginx's configuration, pid, logs, temporary files and
# the FastCGI socket go to <install folder>/WebHost, not to the system's nginx.
here="$(cd "$(dirname "$0")" && pwd)"
if [ -n "$2" ]; then dir="$(cd "$2" && pwd)"
elif [ -d "$here/Web" ]; then dir="$here"
else dir="$here/install"; fi
run="$dir/WebHost"
export MONO_IOMAP=all

stop() {
  [ -f "$run/nginx.pid" ] && kill -TERM "$(cat "$run/nginx.pid")" 2>/dev/null
  [ -f "$run/fastcgi.pid" ] && kill -TERM "$(cat "$run/fastcgi.pid")" 2>/dev/null
  sleep 1
  [ -f "$run/fastcgi.pid" ] && kill -KILL "$(cat "$run/fastcgi.pid")" 2>/dev/null
  rm -f "$run/nginx.pid" "$run/fastcgi.pid" "$run/fastcgi.sock"
}

case "$1" in
  start)
    stop
    mkdir -p "$run/tmp"
    cat > "$run/nginx.conf" <<EOF
user root;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
  access_log $run/access.log;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  scgi_temp_path $run/tmp/scgi;
  uwsgi_temp_path $run/tmp/uwsgi;
  client_max_body_size 20m;
  charset utf-8;
  server {
    listen 127.0.0.1:10008;
    root $dir/Web;
    # The client's link is /DEFAULT.ASPX; the Windows server finds a page whatever its case.
    rewrite (?i)^/default\\.aspx\$ /Default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass unix:$run/fastcgi.sock;
    }
  }
}
EOF
    cd "$dir/Web" || exit 1
    fastcgi-mono-server4 /applications=/:"$dir/Web" /socket=unix:"$run/fastcgi.sock" \
      /logfile="$run/fastcgi.log" /loglevels=Standard > "$run/fastcgi.out" 2>&1 &
    fcgi=$!
    echo $fcgi > "$run/fastcgi.pid"
    nginx -c "$run/nginx.conf" -p "$run" -g "daemon on;" 2>> "$run/error.log" || { stop; exit 1; }
    for i in 1 2 3 4 5 6 7 8 9 10; do [ -f "$run/nginx.pid" ] && break; sleep 0.2; done
    trap 'stop; exit 0' TERM INT HUP
    wait $fcgi 2>/dev/null
    stop ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop [install folder]"; exit 2 ;;
esac
