#!/usr/bin/env bash
# Sobe, como root, o sshd do OpenSSH em 127.0.0.1:2222 com o usuário de teste usuario_sftp (senha senha_xyz),
# para testar e experimentar o TorroRia. Usa configuração, chave e PID próprios: não mexe no sshd da máquina nem na porta 22.
set -e
lDir=/var/lib/torroria-sshd
if [ -f "$lDir/sshd.pid" ] && kill -0 "$(cat "$lDir/sshd.pid")" 2>/dev/null; then
    echo "Servidor SFTP já está no ar em 127.0.0.1:2222"
    exit 0
fi
if [ ! -x /usr/sbin/sshd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y openssh-server
fi
id usuario_sftp >/dev/null 2>&1 || useradd -m -s /bin/bash usuario_sftp
echo "usuario_sftp:senha_xyz" | chpasswd
mkdir -p "$lDir" /run/sshd /home/usuario_sftp
chown usuario_sftp: /home/usuario_sftp
[ -f "$lDir/chave_host" ] || ssh-keygen -q -t ed25519 -N "" -f "$lDir/chave_host"
cat > "$lDir/sshd_config" <<FIM
ListenAddress 127.0.0.1
Port 2222
HostKey $lDir/chave_host
PidFile $lDir/sshd.pid
PasswordAuthentication yes
UsePAM no
Subsystem sftp internal-sftp
FIM
/usr/sbin/sshd -f "$lDir/sshd_config"
echo "Servidor SFTP no ar em 127.0.0.1:2222"
