#!/usr/bin/env bash
# Part of the host stand-in: builds the plug-in and the host, assembles the site (host pages,
# demo database, the plug-in's pages under Plugins/Act4QuoteWeb/, all assemblies in bin/) and
# serves it with fastcgi-mono-server4 behind nginx on 127.0.0.1 until stopped.
# Settings (environment): Q4A_PORT (default 8080), Q4A_SITE (where the site is assembled),
# Q4A_SITE_EXTRA (a folder whose files are copied into the site), Q4A_CONFIGURATION (build
# configuration, default Release), Q4A_NO_BUILD=1 (serve what that configuration last built).
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
port=${Q4A_PORT:-8080}
fcgi_port=$((port + 1))
site=${Q4A_SITE:-$root/stubs/ActWebHost/out/site}
config=${Q4A_CONFIGURATION:-Release}
run=$site.run

if [ "${Q4A_NO_BUILD:-0}" != 1 ]; then
  dotnet build "$root/Act4QuoteWeb/Act4QuoteWeb.csproj" -c "$config" -nologo -v q
  dotnet build "$root/stubs/ActWebHost/ActWebHost.csproj" -c "$config" -nologo -v q
fi

rm -rf "$site" "$run"
mkdir -p "$site/bin" "$site/Plugins/Act4QuoteWeb" "$run/tmp"
cp -r "$root/stubs/ActWebHost/site/." "$site/"
cp -r "$root/Act4QuoteWeb/bin/$config/net48/." "$site/bin/"
cp "$root/stubs/ActWebHost/bin/$config/net48/ActWebHost.dll" "$site/bin/"
find "$root/Act4QuoteWeb/src" \( -name '*.aspx' -o -name '*.ashx' \) -exec cp {} "$site/Plugins/Act4QuoteWeb/" \;
# The plug-in opens both ../Plugins/... and ../plugins/...; paths are case-sensitive here.
ln -s Plugins "$site/plugins"
if [ -n "${Q4A_SITE_EXTRA:-}" ]; then cp -r "$Q4A_SITE_EXTRA/." "$site/"; fi

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp/body;
  proxy_temp_path $run/tmp/proxy;
  fastcgi_temp_path $run/tmp/fastcgi;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      index Default.aspx;
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

pids=()
cleanup() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap cleanup EXIT
trap 'exit 0' INT TERM

# The PDF's logo scaling makes a System.Windows.Forms control, which needs an X display.
Xvfb -displayfd 3 -nolisten tcp 3>"$run/display" 2>"$run/xvfb.log" &
pids+=($!)
for _ in $(seq 50); do [ -s "$run/display" ] && break; sleep 0.1; done
export DISPLAY=":$(cat "$run/display")"
# The plug-in builds its paths with backslashes.
export MONO_IOMAP=all
(cd "$run" && exec fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fcgi_port >"$run/fastcgi.log" 2>&1) &
pids+=($!)
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)
echo "Serving on http://127.0.0.1:$port/App/OpportunityDetail.aspx (sign in as another user: ?user=sam)"
wait -n "${pids[@]}"
