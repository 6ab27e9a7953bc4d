#!/usr/bin/env bash
# Servidor de pruebas: MariaDB en 127.0.0.1, en lugar del Oracle del producto.
# Instala mariadb-server si falta, arranca un servidor desechable (datos en /tmp)
# y crea la base de datos y el usuario; si el servidor ya está arriba no hace daño.
set -eu
PUERTO=3307
DATOS=/tmp/dalrazo-bd
SOCKET=$DATOS/mariadb.sock

if ! command -v mariadbd >/dev/null 2>&1; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin --socket="$SOCKET" -uroot ping >/dev/null 2>&1; then
	if [ ! -d "$DATOS/mysql" ]; then
		mkdir -p "$DATOS"
		mariadb-install-db --no-defaults --datadir="$DATOS" --user="$(id -un)" \
			--auth-root-authentication-method=normal --skip-test-db >"$DATOS/install.log" 2>&1
	fi
	setsid mariadbd --no-defaults --datadir="$DATOS" --socket="$SOCKET" --port="$PUERTO" \
		--bind-address=127.0.0.1 --skip-name-resolve --user="$(id -un)" \
		--pid-file="$DATOS/mariadb.pid" --log-error="$DATOS/error.log" </dev/null >/dev/null 2>&1 &
	for i in $(seq 60); do
		mariadb-admin --socket="$SOCKET" -uroot ping >/dev/null 2>&1 && break
		sleep 1
	done
fi

mariadb --socket="$SOCKET" -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS dalrazo;
CREATE USER IF NOT EXISTS 'dalrazo'@'127.0.0.1' IDENTIFIED BY 'dalrazo';
GRANT ALL ON dalrazo.* TO 'dalrazo'@'127.0.0.1';
SQL
echo "MariaDB en 127.0.0.1:$PUERTO, base de datos dalrazo"
